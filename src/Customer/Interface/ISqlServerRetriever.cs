/*
 * SQL Server name, database prefix and the reported version details, all exposed as strings.
 */
namespace ZalraTix.Customer.Interface
{
    public interface ISqlServerRetriever
    {
        string SqlServerName { get; }
        string DatabasePrefix { get; }
        string SqlVerName { get; }
        string SqlVerNumber { get; }
        string SqlVerLevel { get; }
        string SqlVerEdition { get; }
    }
}
