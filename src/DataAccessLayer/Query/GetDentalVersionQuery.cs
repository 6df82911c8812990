/*
 * Finds the highest dental version. CreateQuery sorts the versions by their version number parts,
 * highest first, and ExecuteQuery returns the top row, or null if there are none.
 */
using System;
using System.Linq;
using ZalraTix.Entity;
using ZalraTix.DataAccessLayer.Core;
using ZalraTix.DataAccessLayer.Models;

namespace ZalraTix.DataAccessLayer.Query
{
	public class GetDentalVersionQuery : DataStoreQuery<DentalVeldaliaContext, DentalVersion, DentalVersion>
	{
		protected override IQueryable<DentalVersion> CreateQuery(DentalVeldaliaContext dbContext)
		{
			if (dbContext == null)
			{
				throw new Exception("Attempting to create query but no Veldalia context was supplied");
			}

			// Each later key only breaks ties in the earlier ones: with rows 5.1 and 5.3 the major
			// parts tie at 5, so the minor part puts 5.3 first.
			var query = dbContext.DentalVersions.OrderByDescending(v => v.MajorVersion).ThenByDescending(v => v.MinorVersion)
				.ThenByDescending(v => v.ServiceRelease).ThenByDescending(v => v.BuildVersion);

			return query;
		}

		protected override DentalVersion ExecuteQuery(IQueryable<DentalVersion> query)
		{
			if (query == null)
			{
				throw new Exception("Attempting to execute query but none was supplied");
			}
			return query.FirstOrDefault();
		}
	}
}
