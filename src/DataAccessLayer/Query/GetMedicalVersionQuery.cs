/*
 * Finds the latest medical version record by sorting versions on UpdateDate, newest first, and
 * returning the top row, or null when there are none.
 */
using System;
using System.Linq;
using ZalraTix.Entity;
using ZalraTix.DataAccessLayer.Core;
using ZalraTix.DataAccessLayer.Models;

namespace ZalraTix.DataAccessLayer.Query
{
	public class GetMedicalVersionQuery : DataStoreQuery<MedicalVeldaliaContext, MedicalVersion, MedicalVersion>
	{
		protected override IQueryable<MedicalVersion> CreateQuery(MedicalVeldaliaContext dbContext)
		{
			if (dbContext == null)
			{
				throw new Exception("Attempting to create query but no Veldalia context was supplied");
			}

			// Unlike the dental version query, this ranks by update date rather than by the parts
			// of a version number.
			var query = dbContext.MedicalVersions.OrderByDescending(v=>v.UpdateDate);

			return query;
		}

		protected override MedicalVersion ExecuteQuery(IQueryable<MedicalVersion> query)
		{
			if (query == null)
			{
				throw new Exception("Attempting to execute query but none was supplied");
			}
			return query.FirstOrDefault();
		}
	}
}
