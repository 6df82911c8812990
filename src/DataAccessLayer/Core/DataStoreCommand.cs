/*
 * Base for write commands; its internal Execute keeps implementations inside this assembly.
 */
namespace ZalraTix.DataAccessLayer.Core
{
	public abstract class DataStoreCommand<TDb>
	{
		internal abstract void Execute(TDb dbContext);
	}
}
