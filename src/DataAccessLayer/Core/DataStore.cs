/*
 * Binds one DbContext to a store, so every query and command it runs, and its SaveChanges, share
 * that single context and its tracked changes.
 */
using System.Data.Entity;

namespace ZalraTix.DataAccessLayer.Core
{
	public class DataStore<TDb>: IDataStore<TDb> where TDb : DbContext
	{
		protected readonly TDb DatabaseContext;

		public DataStore(TDb databaseContext)
		{
			DatabaseContext = databaseContext;
		}

		public TResult Execute<TResult, TEntity>(DataStoreQuery<TDb, TResult, TEntity> query)
			where TEntity : class
		{
			return query.Execute(DatabaseContext);
		}

		public void Execute(DataStoreCommand<TDb> command)
		{
			command.Execute(DatabaseContext);
		}

		/// <summary>
		/// Needed after commands that only Add entities, since those stage changes without writing
		/// them.
		/// </summary>
		public void SaveChanges()
		{
			DatabaseContext.SaveChanges();
		}
	}
}
