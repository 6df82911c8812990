/*
 * Name, version and installation type of the product being registered; Program fills these from
 * the parsed task.
 */
namespace ZalraTix.Customer.Interface
{
    public interface IProductRetriever
    {
        string ProductName { get; }
        string ProductVersion { get; }
        InstallationType InstallationType { get; }
    }
}
