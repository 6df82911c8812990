/*
 * Reads the portal setting from the portal database. The settings are ordered by Id, and
 * ExecuteQuery returns the one with the lowest Id, or null if the table is empty.
 */
using System;
using System.Linq;
using ZalraTix.Entity;
using ZalraTix.DataAccessLayer.Core;
using ZalraTix.DataAccessLayer.Models;

namespace ZalraTix.DataAccessLayer.Query
{
	public class GetPortalSettingsQuery : DataStoreQuery<PortalContext, PortalSetting, PortalSetting>
	{
		protected override IQueryable<PortalSetting> CreateQuery(PortalContext dbContext)
		{
			if (dbContext == null)
			{
				throw new Exception("Attempting to create query but no Veldalia context was supplied");
			}

			// Ordering by Id makes the chosen row stable when more than one setting exists.
			var query = dbContext.PortalSettings.OrderBy(p => p.Id);

			return query;
		}

		protected override PortalSetting ExecuteQuery(IQueryable<PortalSetting> query)
		{
			if (query == null)
			{
				throw new Exception("Attempting to execute query but none was supplied");
			}
			return query.FirstOrDefault();
		}
	}
}
