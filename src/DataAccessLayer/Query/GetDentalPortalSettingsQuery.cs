/*
 * Reads the portal setting from the dental Veldalia database. CreateQuery orders the settings by
 * Id and ExecuteQuery returns the first, so the row with the lowest Id wins.
 */
using System;
using System.Linq;
using ZalraTix.Entity;
using ZalraTix.DataAccessLayer.Core;
using ZalraTix.DataAccessLayer.Models;

namespace ZalraTix.DataAccessLayer.Query
{
	public class GetDentalPortalSettingsQuery : DataStoreQuery<DentalVeldaliaContext, PortalSetting, PortalSetting>
	{
		protected override IQueryable<PortalSetting> CreateQuery(DentalVeldaliaContext dbContext)
		{
			if (dbContext == null)
			{
				throw new Exception("Attempting to create query but no Veldalia context was supplied");
			}

			var query = dbContext.PortalSettings.OrderBy(p => p.Id);

			return query;
		}

		protected override PortalSetting ExecuteQuery(IQueryable<PortalSetting> query)
		{
			if (query == null)
			{
				throw new Exception("Attempting to execute query but none was supplied");
			}
			// Returns null when the table has no rows.
			return query.FirstOrDefault();
		}
	}
}
