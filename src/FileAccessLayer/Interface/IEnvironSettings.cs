/*
 * Persisted settings, each a string with a getter and a setter. Program reads LastRunDateTime to
 * pick a run's starting point. It writes the value back when it applies the default and again
 * after a successful run, both times in yyyy/MM/dd form.
 */
namespace ZalraTix.FileAccessLayer.Interface
{
    public interface IEnvironSettings
    {
        string LastRunDateTime { get; set; }
        string UseSystemAccount { get; set; }
        string SiteId { get; set; }
        string UtilityInstallDateTime { get; set; }
        string ClientId { get; set; }
        string BusinessName { get; set; }
        string NativeTongue { get; set; }
        string Region { get; set; }
        string DatabasePrefix { get; set; }
        string SqlServerName { get; set; }
        string SqlVerName { get; set; }
        string SqlVerNumber { get; set; }
        string SqlVerLevel { get; set; }
        string SqlVerEdition { get; set; }
        string WinVerName { get; set; }
        string WinVerNumber { get; set; }
        string WinVerBuild { get; set; }
        string WinVerReleaseId { get; set; }
    }
}
