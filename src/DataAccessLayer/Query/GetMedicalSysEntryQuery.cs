/*
 * Looks up one medical system record by Snum. The constructor stores the id, CreateQuery filters
 * the medical systems on it, and ExecuteQuery returns the first match or null.
 */
using System;
using System.Linq;
using ZalraTix.Entity;
using ZalraTix.DataAccessLayer.Core;
using ZalraTix.DataAccessLayer.Models;

namespace ZalraTix.DataAccessLayer.Query
{
	public class GetMedicalSysEntryQuery : DataStoreQuery<MedicalVeldaliaContext, MedicalSys, MedicalSys>
	{
		private readonly string _id;

		public GetMedicalSysEntryQuery(string forSnumId)
		{
			_id = forSnumId;
		}

		protected override IQueryable<MedicalSys> CreateQuery(MedicalVeldaliaContext dbContext)
		{
			if (dbContext == null)
			{
				throw new Exception("Attempting to create query but no Veldalia context was supplied");
			}
			// Evaluated as SQL, so whether 'ab' matches 'AB' depends on the database's collation.
			var query = dbContext.MedicalSyses.Where(s => s.Snum == this._id);
			return query;
		}

		protected override MedicalSys ExecuteQuery(IQueryable<MedicalSys> query)
		{
			if (query == null)
			{
				throw new Exception("Attempting to execute query but none was supplied");
			}
			return query.FirstOrDefault();
		}
	}
}
