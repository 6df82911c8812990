/*
 * Gathers a dental practice's identity, version, product and provider-billing-rule details as
 * strings, most of them read through SafeGet with the shared log. Database rows (system entries,
 * portal setting, version) are fetched lazily by the private cached properties through the Get*
 * query helpers, which log exceptions and substitute empty or zero defaults. All the billing-rule
 * properties share one script run, cached on first use, and each read records a pass or fail for
 * its column. KeyResultOutcome summarises only the columns read before it. Client ids get a prefix
 * when VeldaliaNetwork reports the vendor network, and Dispose disposes the injected database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalraTix.DataAccessLayer.Interface;
using ZalraTix.DataAccessLayer.Models;
using ZalraTix.DataAccessLayer.Query;
using ZalraTix.Entity;
using ZalraTix.Customer.Interface;
using ZalraTix.FileAccessLayer.Interface;
using ZalraTix.Helper;
using ZalraTix.Registry.Interface;
using ZalraTix.Scripts;

namespace ZalraTix.Customer
{
    public class DentalCustomer : ICustomerUpdater, ICustomerRetriever, IDisposable
    {
        /// <summary>
        /// Result sets from one run of the billing-rule script. Null until a billing-rule property
        /// is first read, and left null if the script throws, so the next read runs the script
        /// again.
        /// </summary>
        private List<VELDALIAScript.ScriptResult> _providerBillingRulesScriptResults;
        private readonly IDentalDatabase _dentalDatabase;
        private readonly IEnvironSettings _settings;
        private readonly IRegistrationLog _log;
        private readonly IProductRetriever _veldaliaProduct;
        private readonly ILocalMachineRegistry _registry;
        private readonly string _currentRunDatetime;
        private readonly SafeGet _safeGet;
        private PortalSetting _portalSetting;
        private DentalSys _sys;
        private DentalSys _sysOffice;
        private DentalVersion _version;
        /// <summary>
        /// Pass or fail per script column, keyed by the column name given to
        /// GetProviderBillingRulesValueFor. A later read of the same column overwrites the earlier
        /// outcome.
        /// </summary>
        private Dictionary<string, bool> _billingRuleCheckMap = new Dictionary<string, bool>();
            

        public DentalCustomer(
            string currentRunDateTime,
            IDentalDatabase database,
            IEnvironSettings settings,
            IRegistrationLog log,
            IProductRetriever veldaliaProduct,
            ILocalMachineRegistry registry)
        {
            _currentRunDatetime = currentRunDateTime;
            _dentalDatabase = database;
            _settings = settings;
            _log = log;
            // A null product is replaced by one with an empty name and version. ProductName then
            // falls back to the registry, and ProductVersion to the database version.
            _veldaliaProduct = veldaliaProduct ?? new VeldaliaProduct() {ProductName = "", ProductVersion = ""};
            _registry = registry;

            // A new GUID is written into the settings object only when settings exist and have no
            // site id. SiteId then reports that same value for the life of the settings object.
            if (string.IsNullOrWhiteSpace(_settings?.SiteId) && _settings != null)
            {
                _settings.SiteId = Guid.NewGuid().ToString();
            }

            // Most public getters below route through this helper, which is given the same log the
            // query helpers write to.
            _safeGet = new SafeGet(_log);
        }

        public string Email => _safeGet.ReturnValue(() => SysOffice?.Email);
        public string DatabaseVersion => _safeGet.ReturnValue(GetFormattedVersion);
        public string InstallEnteredClientId => _safeGet.ReturnValue(() => GetQualifiedClientId(_settings?.ClientId));
        public string InstallEnteredBusinessName => _safeGet.ReturnValue(() => _settings?.BusinessName);
        public string SiteId => _safeGet.ReturnValue(() => _settings?.SiteId);
        public string UtilityInstallDateTime => _safeGet.ReturnValue(() => _settings?.UtilityInstallDateTime);
        public string ClientId => _safeGet.ReturnValue(() => GetQualifiedClientId(Portal?.ClientId));
        public string BusinessName => _safeGet.ReturnValue(() => Sys?.BusinessName);
        public string Street => _safeGet.ReturnValue(() => Sys?.Street);
        public string CityProvState => _safeGet.ReturnValue(() => Sys?.CityProvState);
        public string PostalZipCode => _safeGet.ReturnValue(() => Sys?.PostalZipCode);
        public string Phone => _safeGet.ReturnValue(() => Sys?.Phone);
        public string NativeTongue => _safeGet.ReturnValue(() => _settings?.NativeTongue);
        public string Region => _safeGet.ReturnValue(() => _settings?.Region);
        public string Department => _safeGet.ReturnValue(() => "Dental");
        /// <summary>
        /// The injected product's name wins when it is not blank. Otherwise the name is derived
        /// from the registry Country value.
        /// </summary>
        public string ProductName => _safeGet.ReturnValue(() => !string.IsNullOrWhiteSpace(_veldaliaProduct?.ProductName) ? _veldaliaProduct?.ProductName : GetDentalProductNameFromRegistry());
        public string ProductVersion => _safeGet.ReturnValue(() => !string.IsNullOrWhiteSpace(_veldaliaProduct?.ProductVersion) ? _veldaliaProduct?.ProductVersion : GetFormattedVersion());
        public string InstallationType => _safeGet.ReturnValue(() => _veldaliaProduct?.InstallationType.ToString());
        /// <summary>
        /// Read through the injected registry with an empty default.
        /// GetDentalProductNameFromRegistry instead opens the 64-bit registry view directly.
        /// </summary>
        public string VeldaliaServer => _safeGet.ReturnValue(() => _registry?.GetValue(@"SOFTWARE\ObbeBex\VELDALIADent", "SERVER", ""));
        public string LastRunDateTime => _safeGet.ReturnValue(() => _settings.LastRunDateTime);
        /// <summary>
        /// Not wrapped in SafeGet; a null run time is reported as an empty string.
        /// </summary>
        public string CurrentRunDateTime => _currentRunDatetime ?? "";
        public string ProvidersHavingPracticeProviderRule => GetProviderBillingRulesValueFor("ProviderHavingPracticeProviderRule");
        public string ProvidersHavingNoBPR => GetProviderBillingRulesValueFor("ProvidersHavingNoBPR");
        public string ProvidersHavingIncorrectBPR => GetProviderBillingRulesValueFor("ProviderHavingIncorrectBPR");
        public string HygienistWithIncompleteBPR => GetProviderBillingRulesValueFor("HygienistWithIncompleteBPR");
        public string HygienistWithIncompleteBPRIncludeProviderWithBilling => GetProviderBillingRulesValueFor("HygienistWithIncompleteBPRIncludeProviderWithBilling");
        public string AssociateWithIncompleteBPR => GetProviderBillingRulesValueFor("AssociateWithIncompleteBPR");
        public string AssociateWithIncompleteBPRIncludeProviderWithBilling => GetProviderBillingRulesValueFor("AssociateWithIncompleteBPRIncludeProviderWithBilling");
        public string ProvidersHavingNoBPRWithBilling => GetProviderBillingRulesValueFor("ProvidersHavingNoBPRWithBilling");
        public string ProviderWithUsualDentistRule => GetProviderBillingRulesValueFor("ProviderWithUsualDentistRule");
        public string ProvidersHavingIncorrectBPRWithBilling => GetProviderBillingRulesValueFor("ProvidersHavingIncorrectBPRWithBilling");
        public string MostRecentFinancialTransaction => GetProviderBillingRulesValueFor("MostRecentFinancialTransaction");
        /// <summary>
        /// Depends on call order: it reflects only the billing-rule properties already read, and it
        /// gives "Error" if none have been read.
        /// </summary>
        public string KeyResultOutcome => GetKeyResultOutcome();

        /// <summary>
        /// Each lookup runs once and its result is kept, including the logged fallback objects. A
        /// null query result leaves the field null, so the query runs again on the next access.
        /// </summary>
        private PortalSetting Portal => _portalSetting ?? (_portalSetting = GetDentalPortalSetting());
        private DentalSys Sys => _sys ?? (_sys = GetDentalSysEntry(""));
        private DentalSys SysOffice => _sysOffice ?? (_sysOffice = GetDentalSysEntry("OFFIC"));
        private DentalVersion Version => _version ?? (_version = GetDentalVersion());
        
        private string GetFormattedVersion()
        {
            var major = Version?.MajorVersion;
            var minor = Version?.MinorVersion;
            var build = Version?.ServiceRelease;
            var revision = Version?.BuildVersion;

            var formatted = $"{major}.{minor}.{build}.{revision}";
            return formatted;
        }

        /// <summary>
        /// Returns the query result. After a logged exception it returns a not-installed site with
        /// a freshly generated GUID, so every failing call yields a different SiteId.
        /// </summary>
        private DentalInstallationSite GetDentalInstallationSite()
        {
            try
            {
                return _dentalDatabase?.Veldalia.Execute(new GetDentalInstallationSiteQuery());
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return new DentalInstallationSite {Installed = false, SiteId = Guid.NewGuid()};
        }

        private DentalVersion GetDentalVersion()
        {
            try
            {
                return _dentalDatabase?.Veldalia.Execute(new GetDentalVersionQuery());
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return new DentalVersion {BuildVersion = 0, MajorVersion = 0, MinorVersion = 0, ServiceRelease = 0};
        }

        private PortalSetting GetDentalPortalSetting()
        {
            try
            {
                return _dentalDatabase?.Veldalia.Execute(new GetDentalPortalSettingsQuery());
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            // An empty ClientId here makes ClientId report "Unknown" outside the vendor network.
            return new PortalSetting {Id = 0, ClientId = ""};
        }

        private DentalSys GetDentalSysEntry(string snumId)
        {
            try
            {
                // Sys passes an empty snum and SysOffice passes "OFFIC". Each result is cached in
                // its own field.
                return _dentalDatabase?.Veldalia.Execute(new GetDentalSysEntryQuery(snumId));
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            // All fields are empty strings, so the address getters return empty text rather than
            // null after a failed query.
            return new DentalSys() {BusinessName = "", CityProvState = "", Email = "", Phone = "", PostalZipCode = "", Snum = "", Street = ""};
        }

        private string GetDentalProductNameFromRegistry()
        {
            try
            {
                // Opens the 64-bit view of the local machine hive, read-only. A missing key leaves
                // subKeyCurrent null, which falls through to the empty result.
                using (var localKeyCurrent = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
                using (var subKeyCurrent = localKeyCurrent.OpenSubKey(@"SOFTWARE\ObbeBex\VELDALIADent", false))
                {
                    var value = subKeyCurrent?.GetValue("Country");
                    if (value != null)
                    {
                        // A value that is not a string becomes empty and yields an empty name.
                        var country = value as string ?? "";
                        if (string.IsNullOrWhiteSpace(country))
                        {
                            return "";
                        }
                        // Any non-blank value starting with "Can", in any letter case, gives
                        // "dcs". Every other non-blank value gives "dus".
                        if (country.StartsWith("Can", StringComparison.OrdinalIgnoreCase))
                        {
                            return "dcs";
                        }
                        return "dus";
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return "";
        }

        /// <summary>
        /// Finds the single result set whose columns include the given name and flattens the values
        /// of all its rows into one comma-joined string. Every path records success or failure for
        /// KeyResultOutcome.
        /// </summary>
        private string GetProviderBillingRulesValueFor(string columnName)
        {
            try
            {
                if (_providerBillingRulesScriptResults == null)
                {
                    _providerBillingRulesScriptResults = VELDALIAScript.ExecuteScript(VELDALIAScript.ProviderBillingRuleCheck);
                }

                // Exactly one matching result set is required. Zero or several matches return an
                // error text and record a failure.
                var result = _providerBillingRulesScriptResults.Where(s => s.Columns.Contains(columnName)).ToList();
                if (result.Count > 1)
                {
                    return SaveKeyResultOutcome(columnName, false, $"Error: Multiple result sets for '{columnName}'");
                }
                if (result.Count == 0)
                {
                    return SaveKeyResultOutcome(columnName, false, $"Error: No result set for '{columnName}'");
                }

                // Example: two rows holding "12" and "15" give "12,15". No rows give blank text,
                // which is reported as "None" and counted as a pass.
                var values = result[0].Rows.SelectMany(r => r.Values).ToList();
                var commaSeparatedValues = string.Join(",", values);

                if (string.IsNullOrWhiteSpace(commaSeparatedValues))
                {
                    return SaveKeyResultOutcome(columnName, true, "None");
                }

                return SaveKeyResultOutcome(columnName, true, commaSeparatedValues);
            }
            catch (Exception e)
            {
                _log.Error(e);
                // Script or lookup failures return the exception message instead of throwing, and
                // record a failure for this column.
                return SaveKeyResultOutcome(columnName, false, e.Message);
            }
        }

        private string SaveKeyResultOutcome(string columnName, bool outcome, string returnValue)
        {
            _billingRuleCheckMap[columnName] = outcome;
            return returnValue;
        }

        private string GetKeyResultOutcome()
        {
            try
            {
                // "Valid" needs at least one recorded check, with every recorded check passed. An
                // empty map gives "Error".
                return _billingRuleCheckMap.Count > 0 && _billingRuleCheckMap.All(pair => pair.Value) ? "Valid" : "Error";
            }
            catch
            {
                return "Error";
            }
        }

        private string GetProvidersFromQuery(string sql)
        {
            return FormatCSV(_dentalDatabase?.Veldalia.Execute(new GetProviderQuery(sql)));
        }

        private string GetFinancialTransactionFromQuery(string sql)
        {
            var transactionDateTime = _dentalDatabase?.Veldalia.Execute(new GetMostRecentFinancialTransactionQuery(sql))?
                .FinancialTransactionDateTime;
            // A missing result or a blank timestamp is reported as "None".
            return !string.IsNullOrWhiteSpace(transactionDateTime) ? transactionDateTime : "None";
        }

        private string FormatCSV(List<Provider> providerList)
        {
            if (providerList == null)
            {
                return "";
            }

            var filterList = providerList.Where(p => !string.IsNullOrWhiteSpace(p.Id));
            // Example: ids " 12 ", "" and "15" give "12, 15". Blank ids are dropped first, and the
            // rest are joined with a comma and a space.
            return string.Join(", ", filterList.Select(p => p.Id.Trim()));
        }

        private string GetQualifiedClientId(string clientId)
        {
            // Inside the vendor network the prefix is added even when the id is empty, so
            // "Veldalia_" is returned rather than "Unknown".
            var outValue = VeldaliaNetwork.IsVeldaliaDomain() ? "Veldalia_" + clientId : clientId;
            // Outside the vendor network, a null, empty or whitespace id becomes "Unknown", while
            // "ABC" stays "ABC".
            if (string.IsNullOrWhiteSpace(outValue))
            {
                return "Unknown";
            }

            return outValue;
        }

        public void UpdateDatabaseClientInfo()
        {
        }

        public void Dispose()
        {
            // Disposes the database handed to the constructor, so that database is unusable once
            // this instance is disposed.
            _dentalDatabase?.Dispose();
        }
    }
}
