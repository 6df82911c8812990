/*
 * Collects one site's telemetry into a flat set of string properties that Json.NET serializes as
 * the event body. The full constructor copies every value from the customer, SQL Server and
 * network retrievers, reading each getter once, and appends the logged errors last. The log-only
 * constructor fills just the command line, the outcome and the errors, leaving every other
 * property at its empty-string default. ToJson is what AzureEventHub sends, so each property name
 * becomes a JSON key that receivers and tests look up.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using ZalraTix.Customer.Interface;
using ZalraTix.FileAccessLayer.Interface;
using ZalraTix.Telemetry.Interface;

namespace ZalraTix.Telemetry
{
    /// <summary>
    /// One site's telemetry: the customer, SQL Server and machine values, read once when the event
    /// is built.
    /// </summary>
    public class TelemetrySite : ITelemetryEvent
    {
        /// <summary>
        /// The full event. KeyResultOutcome is read after every billing-rule value, since the
        /// customer's outcome reflects only the rules already read.
        /// </summary>
        public TelemetrySite(ICustomerRetriever customer, ISqlServerRetriever sqlServer, INetworkRetriever network, IRegistrationLog log)
        {
            // The whole command line of the running process, not just the parsed options.
            AppCommandLine = Environment.CommandLine;
            Department = customer.Department;
            SiteId = customer.SiteId;
            UtilityInstallDateTime = customer.UtilityInstallDateTime;
            ClientId = customer.ClientId;
            InstallEnteredClientId = customer.InstallEnteredClientId;
            InstallEnteredBusinessName = customer.InstallEnteredBusinessName;
            BusinessName = customer.BusinessName;
            Street = customer.Street;
            CityProvState = customer.CityProvState;
            PostalZipCode = customer.PostalZipCode;
            Email = customer.Email;
            Phone = customer.Phone;
            NativeTongue = customer.NativeTongue;
            Region = customer.Region;
            DatabaseVersion = customer.DatabaseVersion;
            ProductName = customer.ProductName;
            ProductVersion = customer.ProductVersion;
            InstallationType = customer.InstallationType;
            VeldaliaServer = customer.VeldaliaServer;
            // Both run times are copied as the strings the customer retriever supplies.
            LastRunDateTime = customer.LastRunDateTime;
            CurrentRunDateTime = customer.CurrentRunDateTime;
            // Each billing-rule value is read here, before KeyResultOutcome further down.
            ProvidersHavingPracticeProviderRule = customer.ProvidersHavingPracticeProviderRule;
            ProvidersHavingNoBPR = customer.ProvidersHavingNoBPR;
            ProvidersHavingIncorrectBPR = customer.ProvidersHavingIncorrectBPR;
            HygienistWithIncompleteBPR = customer.HygienistWithIncompleteBPR;
            HygienistWithIncompleteBPRIncludeProviderWithBilling = customer.HygienistWithIncompleteBPRIncludeProviderWithBilling;
            AssociateWithIncompleteBPR = customer.AssociateWithIncompleteBPR;
            AssociateWithIncompleteBPRIncludeProviderWithBilling = customer.AssociateWithIncompleteBPRIncludeProviderWithBilling;
            ProvidersHavingNoBPRWithBilling = customer.ProvidersHavingNoBPRWithBilling;
            ProviderWithUsualDentistRule = customer.ProviderWithUsualDentistRule;
            ProvidersHavingIncorrectBPRWithBilling = customer.ProvidersHavingIncorrectBPRWithBilling;
            MostRecentFinancialTransaction = customer.MostRecentFinancialTransaction;
            KeyResultOutcome = customer.KeyResultOutcome;
            // The SQL Server values come after all the customer values; reading order matters only
            // where a getter depends on an earlier one.
            SqlServerName = sqlServer.SqlServerName;
            DatabasePrefix = sqlServer.DatabasePrefix;
            SqlVerName = sqlServer.SqlVerName;
            SqlVerNumber = sqlServer.SqlVerNumber;
            SqlVerLevel = sqlServer.SqlVerLevel;
            SqlVerEdition = sqlServer.SqlVerEdition;
            // The network and Windows values are read last, before the errors.
            InternetProtocolAddress = network.InternetProtocolAddress;
            MachineName = network.MachineName;
            DomainName = network.DomainName;
            UserName = network.UserName;
            WindowsBuild = network.WindowsBuild;
            WindowsReleaseId = network.WindowsReleaseId;
            // Error is read after every other getter, so it gathers every error the log holds at
            // this point, including any that the getters above logged, provided they use this same
            // log.
            Error = GetErrors(log);
        }

        /// <summary>
        /// The minimal event sent after a failure, built from the log alone; every other value is
        /// empty.
        /// </summary>
        public TelemetrySite(IRegistrationLog log)
        {
            AppCommandLine = Environment.CommandLine;
            // The outcome is taken from the value the log has stored under "KeyResultOutcome", not
            // from a customer retriever.
            KeyResultOutcome = log.GetValue("KeyResultOutcome");
            Error = GetErrors(log);
        }

        /// <summary>
        /// Has no initializer because both constructors set it.
        /// </summary>
        public string AppCommandLine { get; }
        /// <summary>
        /// The empty-string defaults make the minimal event serialize these keys as "" rather than
        /// null; the full constructor overwrites them with whatever the retrievers return, which
        /// may be null.
        /// </summary>
        public string Department { get; } = "";
        public string SiteId { get; } = "";
        public string UtilityInstallDateTime { get; } = "";
        public string ClientId { get; } = "";
        public string InstallEnteredClientId { get; } = "";
        public string InstallEnteredBusinessName { get; } = "";
        public string BusinessName { get; } = "";
        public string Street { get; } = "";
        public string CityProvState { get; } = "";
        public string PostalZipCode { get; } = "";
        public string Email { get; } = "";
        public string Phone { get; } = "";
        public string NativeTongue { get; } = "";
        public string Region { get; } = "";
        public string DatabaseVersion { get; } = "";
        public string ProductName { get; } = "";
        public string ProductVersion { get; } = "";
        public string InstallationType { get; } = "";
        public string VeldaliaServer { get; } = "";
        public string LastRunDateTime { get; } = "";
        public string CurrentRunDateTime { get; } = "";
        public string ProvidersHavingPracticeProviderRule { get; } = "";
        public string ProvidersHavingNoBPR { get; } = "";
        public string ProvidersHavingIncorrectBPR { get; } = "";
        public string HygienistWithIncompleteBPR { get; } = "";
        public string HygienistWithIncompleteBPRIncludeProviderWithBilling { get; } = "";
        public string AssociateWithIncompleteBPR { get; } = "";
        public string AssociateWithIncompleteBPRIncludeProviderWithBilling { get; } = "";
        public string ProvidersHavingNoBPRWithBilling { get; } = "";
        public string ProviderWithUsualDentistRule { get; } = "";
        public string ProvidersHavingIncorrectBPRWithBilling { get; } = "";
        public string MostRecentFinancialTransaction { get; } = "";
        /// <summary>
        /// Left without a default, like Error, because both constructors assign it.
        /// </summary>
        public string KeyResultOutcome { get; }
        public string SqlServerName { get; } = "";
        public string DatabasePrefix { get; } = "";
        public string SqlVerName { get; } = "";
        public string SqlVerNumber { get; } = "";
        public string SqlVerLevel { get; } = "";
        public string SqlVerEdition { get; } = "";
        public string InternetProtocolAddress { get; } = "";
        public string MachineName { get; } = "";
        public string DomainName { get; } = "";
        public string UserName { get; } = "";
        public string WindowsBuild { get; } = "";
        public string WindowsReleaseId { get; } = "";
        public string Error { get; }

        /// <summary>
        /// Serializes every public property under its own name with Json.NET's defaults, so
        /// renaming a property renames its JSON key.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Joins the message of each logged error with Environment.NewLine; errors "a" and "b" give
        /// "a" + NewLine + "b", and an empty error list gives "".
        /// </summary>
        private static string GetErrors(IRegistrationLog log)
        {
            return string.Join(Environment.NewLine, log.Errors.Select(e => e.Message));
        }
    }
}
