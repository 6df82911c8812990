/*
 * Runs a caller-supplied SQL script against the dental Veldalia database and wraps the first value
 * it returns as a DentalFinancialTransaction.
 */
using System.Linq;
using ZalraTix.Entity;
using ZalraTix.DataAccessLayer.Core;
using ZalraTix.DataAccessLayer.Models;

namespace ZalraTix.DataAccessLayer.Query
{
	public class GetMostRecentFinancialTransactionQuery : DataStoreQuery<DentalVeldaliaContext, DentalFinancialTransaction, DentalFinancialTransaction>
	{
		private string _script;

		public GetMostRecentFinancialTransactionQuery(string script)
		{
			_script = script;
		}

		protected override IQueryable<DentalFinancialTransaction> CreateQuery(DentalVeldaliaContext dbContext)
		{
			// The script must yield a single string column, and each value becomes
			// FinancialTransactionDateTime. Select and AsQueryable work in memory, and the SQL
			// runs only when the result is enumerated.
			var query = dbContext.Database.SqlQuery<string>(_script).Select(transactionDateTime => new DentalFinancialTransaction() {FinancialTransactionDateTime = transactionDateTime});
			return query.AsQueryable();
		}

		protected override DentalFinancialTransaction ExecuteQuery(IQueryable<DentalFinancialTransaction> query)
		{
			// Takes the first row the script returns, so any newest-first ordering must come from
			// the script itself; no rows gives null.
			return query.FirstOrDefault();
		}
	}
}
