/*
 * Read-only text about the machine: its address, name, domain, current user and Windows build and
 * release.
 */
namespace ZalraTix.Customer.Interface
{
    public interface INetworkRetriever
    {
        string InternetProtocolAddress { get; }
        string MachineName { get; }
        string DomainName { get; }
        string UserName { get; }
        string WindowsBuild { get; }
        string WindowsReleaseId { get; }
    }
}
