/*
 * Store over a database context type that runs typed queries and commands and commits pending
 * changes through SaveChanges.
 */
namespace ZalraTix.DataAccessLayer.Core
{
    public interface IDataStore<TDb>
    {
        TResult Execute<TResult, TEntity>(DataStoreQuery<TDb, TResult, TEntity> query) where TEntity : class;

        void Execute(DataStoreCommand<TDb> command);

        void SaveChanges();
    }
}
