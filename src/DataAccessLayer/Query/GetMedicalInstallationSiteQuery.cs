/*
 * Finds the medical installation site flagged as installed, in the same way as the dental query.
 * CreateQuery keeps only sites whose Installed flag is set, and ExecuteQuery returns the first or
 * null.
 */
using System;
using System.Linq;
using ZalraTix.Entity;
using ZalraTix.DataAccessLayer.Core;
using ZalraTix.DataAccessLayer.Models;

namespace ZalraTix.DataAccessLayer.Query
{
	public class GetMedicalInstallationSiteQuery : DataStoreQuery<MedicalVeldaliaContext, MedicalInstallationSite, MedicalInstallationSite>
	{
		protected override IQueryable<MedicalInstallationSite> CreateQuery(MedicalVeldaliaContext dbContext)
		{
			if (dbContext == null)
			{
				throw new Exception("Attempting to create query but no Veldalia context was supplied");
			}
			// With several flagged sites and no ordering, the database decides which one is
			// returned.
			var query = dbContext.MedicalInstallationSites.Where(a => a.Installed);
			return query;
		}

		protected override MedicalInstallationSite ExecuteQuery(IQueryable<MedicalInstallationSite> query)
		{
			if (query == null)
			{
				throw new Exception("Attempting to execute query but none was supplied");
			}
			return query.FirstOrDefault();
		}
	}
}
