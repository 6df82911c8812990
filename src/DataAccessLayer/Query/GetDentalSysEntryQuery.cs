/*
 * Looks up one dental system record by its Snum. The id given to the constructor is kept in a
 * field and used by CreateQuery's filter, and ExecuteQuery returns the first match or null.
 */
using System;
using System.Linq;
using ZalraTix.Entity;
using ZalraTix.DataAccessLayer.Core;
using ZalraTix.DataAccessLayer.Models;

namespace ZalraTix.DataAccessLayer.Query
{
	public class GetDentalSysEntryQuery : DataStoreQuery<DentalVeldaliaContext, DentalSys, DentalSys>
	{
		private readonly string _id;

		public GetDentalSysEntryQuery(string forSnumId)
		{
			_id = forSnumId;
		}

		protected override IQueryable<DentalSys> CreateQuery(DentalVeldaliaContext dbContext)
		{
			if (dbContext == null)
			{
				throw new Exception("Attempting to create query but no Veldalia context was supplied");
			}
			// The comparison runs in SQL, so matching rules such as case sensitivity follow the
			// database.
			var query = dbContext.DentalSyses.Where(s => s.Snum == this._id);
			return query;
		}

		protected override DentalSys ExecuteQuery(IQueryable<DentalSys> query)
		{
			if (query == null)
			{
				throw new Exception("Attempting to execute query but none was supplied");
			}
			return query.FirstOrDefault();
		}
	}
}
