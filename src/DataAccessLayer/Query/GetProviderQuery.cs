/*
 * Runs a caller-supplied SQL script against the dental Veldalia database and returns one Provider
 * per row, with the row's single string value as its Id.
 */
using System.Linq;
using System.Collections.Generic;
using ZalraTix.Entity;
using ZalraTix.DataAccessLayer.Core;
using ZalraTix.DataAccessLayer.Models;

namespace ZalraTix.DataAccessLayer.Query
{
	public class GetProviderQuery : DataStoreQuery<DentalVeldaliaContext, List<Provider>, Provider>
	{
		private string _script;

		public GetProviderQuery(string script)
		{
			_script = script;
		}

		protected override IQueryable<Provider> CreateQuery(DentalVeldaliaContext dbContext)
		{
			var query = dbContext.Database.SqlQuery<string>(_script).Select(id => new Provider() { Id = id });
			return query.AsQueryable();
		}

		protected override List<Provider> ExecuteQuery(IQueryable<Provider> query)
		{
			// ToList runs the script and reads every row; no rows gives an empty list.
			return query.ToList();
		}
	}
}
