/*
 * Template for reads: Execute has the subclass build an IQueryable from the context, then has the
 * subclass run that query to produce the result.
 */
using System.Linq;

namespace ZalraTix.DataAccessLayer.Core
{
	public abstract class DataStoreQuery<TDb, TResult, TEntity> where TEntity : class
	{
		protected abstract IQueryable<TEntity> CreateQuery(TDb dbContext);

		protected abstract TResult ExecuteQuery(IQueryable<TEntity> query);

		internal TResult Execute(TDb dbContext)
		{
			var query = CreateQuery(dbContext);
			return ExecuteQuery(query);
		}
	}
}
