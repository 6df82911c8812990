/*
 * Finds the dental installation site flagged as installed. CreateQuery filters the context's sites
 * on Installed, and ExecuteQuery takes the first match, or null when no site is flagged.
 */
using System;
using System.Linq;
using ZalraTix.Entity;
using ZalraTix.DataAccessLayer.Core;
using ZalraTix.DataAccessLayer.Models;

namespace ZalraTix.DataAccessLayer.Query
{
	public class GetDentalInstallationSiteQuery: DataStoreQuery<DentalVeldaliaContext, DentalInstallationSite, DentalInstallationSite>
	{
		protected override IQueryable<DentalInstallationSite> CreateQuery(DentalVeldaliaContext dbContext)
		{
			if (dbContext == null)
			{
				throw new Exception("Attempting to create query but no Veldalia context was supplied");
			}
			// No ordering is applied, so when several sites are flagged, the database decides
			// which one comes first.
			var query = dbContext.DentalInstallationSites.Where(a => a.Installed);
			return query;
		}

		protected override DentalInstallationSite ExecuteQuery(IQueryable<DentalInstallationSite> query)
		{
			if (query == null)
			{
				throw new Exception("Attempting to execute query but none was supplied");
			}
			return query.FirstOrDefault();
		}
	}
}
