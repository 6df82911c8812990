/*
 * Adds to the customer view one call that writes client information back to the database.
 */
namespace ZalraTix.Customer.Interface
{
    public interface ICustomerUpdater : ICustomerRetriever
    {
        void UpdateDatabaseClientInfo();
    }
}
