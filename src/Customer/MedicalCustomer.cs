/*
 * Builds a customer record for a medical install by combining environment settings, an optional
 * product descriptor, a registry value and rows read from the medical database, and can write a
 * missing client id or business name back to that database. The private Installation Site, Portal,
 * Sys and Version properties each run their query on first read and keep the result in a backing
 * field, so later reads reuse it. Each loader logs a failed query and hands back a default object
 * with empty strings instead of throwing. Dispose passes disposal on to the injected database
 * object.
 */
using ZalraTix.Customer.Interface;
using ZalraTix.DataAccessLayer.Command;
using ZalraTix.DataAccessLayer.Interface;
using ZalraTix.DataAccessLayer.Query;
using ZalraTix.Entity;
using ZalraTix.FileAccessLayer.Interface;
using ZalraTix.Registry.Interface;
using System;

namespace ZalraTix.Customer
{
	public class MedicalCustomer : ICustomerUpdater, ICustomerRetriever, IDisposable
	{
		private readonly IMedicalDatabase _medicalDatabase;

		private readonly IEnvironSettings _settings;

		private readonly IRegistrationLog _log;

		private readonly IProductRetriever _veldaliaProduct;

		private readonly ILocalMachineRegistry _registry;

		private MedicalInstallationSite _installationSite;

		private PortalSetting _portalSetting;

		private MedicalSys _sys;
		private MedicalVersion _version;

		public MedicalCustomer(IMedicalDatabase database, IEnvironSettings settings, IRegistrationLog log, IProductRetriever veldaliaProduct, ILocalMachineRegistry registry)
		{
			_medicalDatabase = database;
			_settings = settings;
			_log = log;
			// With no product supplied, the empty name and version make ProductName fall back to
			// its fixed name and ProductVersion fall back to the formatted database version.
			_veldaliaProduct = veldaliaProduct ?? new VeldaliaProduct()
			{
				ProductName = "",
				ProductVersion = ""
			};
			_registry = registry;
		}

		/// <summary>
		/// The cached value is assigned inside the getter, so a loader that returns null, such as
		/// when the database is null, is queried again on every read.
		/// </summary>
		private MedicalInstallationSite InstallationSite => _installationSite ?? (_installationSite = GetInstallationSite());
		private PortalSetting Portal => _portalSetting ?? (_portalSetting = GetPortalSetting());
		private MedicalSys Sys => _sys ?? (_sys = GetMedicalSysEntry(""));
		private MedicalVersion Version => _version ?? (_version = GetMedicalVersion());
		public string Email => Sys?.Email;
		public string DatabaseVersion => GetFormattedVersion();
		public string InstallEnteredClientId => _settings?.ClientId;
		public string InstallEnteredBusinessName => _settings?.BusinessName;
		/// <summary>
		/// Empty unless the site reports Installed; the default built after a failed query has
		/// Installed false, so its freshly generated Guid is never exposed here.
		/// </summary>
		public string SiteId => InstallationSite?.Installed ?? false ? InstallationSite.SiteId.ToString() : "";
		public string UtilityInstallDateTime => _settings?.UtilityInstallDateTime;
		/// <summary>
		/// Prefers the client id from the sys entry and reads the portal setting only when that id
		/// is blank or whitespace.
		/// </summary>
		public string ClientId => !string.IsNullOrWhiteSpace(Sys?.ClientId) ? Sys?.ClientId : Portal?.ClientId;
		public string BusinessName => Sys?.BusinessName;
		public string Street => Sys?.Street;
		public string CityProvState => Sys?.CityProvState;
		public string PostalZipCode => Sys?.PostalZipCode;
		public string Phone => Sys?.Phone;
		public string NativeTongue => _settings?.NativeTongue;
		public string Region => _settings?.Region;
		public string Department => "Medical";
		public string ProductName => !string.IsNullOrWhiteSpace(_veldaliaProduct?.ProductName) ? _veldaliaProduct?.ProductName : "VELDALIAMed";
		public string ProductVersion => !string.IsNullOrWhiteSpace(_veldaliaProduct?.ProductVersion) ? _veldaliaProduct?.ProductVersion : GetFormattedVersion();
		public string InstallationType => _veldaliaProduct?.InstallationType.ToString();
		public string VeldaliaServer => _registry?.GetValue("SOFTWARE\\VELDALIAMed", "SERVER", "");
		/// <summary>
		/// These report fields are constant empty strings for this department.
		/// </summary>
		public string LastRunDateTime => "";
		public string CurrentRunDateTime => "";
		public string ProvidersHavingPracticeProviderRule => "";
		public string ProvidersHavingNoBPR => "";
		public string ProvidersHavingIncorrectBPR => "";
		public string HygienistWithIncompleteBPR => "";
		public string HygienistWithIncompleteBPRIncludeProviderWithBilling => "";
		public string AssociateWithIncompleteBPR => "";
		public string AssociateWithIncompleteBPRIncludeProviderWithBilling => "";
		public string ProvidersHavingNoBPRWithBilling => "";
		public string ProviderWithUsualDentistRule => "";
		public string ProvidersHavingIncorrectBPRWithBilling => "";
		public string MostRecentFinancialTransaction => "";
		public string KeyResultOutcome => "";

		/// <summary>
		/// A value counts as valid when it is non-blank and at least five characters long. For
		/// example, with an installer-entered id "AB12345" and a blank database id,
		/// isClientIdMissing is true, so the installer id is written together with the current
		/// database business name, unless that name is missing too. ClientId includes the portal
		/// fallback, so a portal id also counts as present.
		/// </summary>
		public void UpdateDatabaseClientInfo()
		{
			// Try and set client id and practice name on the local database
			var custClientIdValid = !string.IsNullOrWhiteSpace(InstallEnteredClientId) && InstallEnteredClientId.Length >= 5;
			var custPracticeValid = !string.IsNullOrWhiteSpace(InstallEnteredBusinessName) && InstallEnteredBusinessName.Length >= 5;
			var databaseClientIdValid = !string.IsNullOrWhiteSpace(ClientId) && ClientId.Length >= 5;
			var databasePracticeValid = !string.IsNullOrWhiteSpace(BusinessName) && BusinessName.Length >= 5;

			var isClientIdMissing = custClientIdValid && !databaseClientIdValid;
			var isPracticeMissing = custPracticeValid && !databasePracticeValid;

			// When the database already holds valid values, or the installer values are themselves
			// invalid, nothing is written.
			if (!isClientIdMissing && !isPracticeMissing)
			{
				return;
			}

			var clientId = isClientIdMissing ? InstallEnteredClientId : ClientId;
			var businessName = isPracticeMissing ? InstallEnteredBusinessName : BusinessName;

			try
			{
				var updClientInfoCommand = new UpdateMedicalSysCommand("", clientId, businessName);
				_medicalDatabase.Veldalia.Execute(updClientInfoCommand);
				// Execute only stages the update; SaveChanges persists it. A failure is logged and
				// swallowed, and the cached sys entry is not reloaded, so this instance keeps
				// returning the values it read before.
				_medicalDatabase.Veldalia.SaveChanges();
			}
			catch (Exception ex)
			{
				_log.Error(ex);
			}
		}

		public void Dispose()
		{
			_medicalDatabase?.Dispose();
		}

		private MedicalVersion GetMedicalVersion()
		{
			try
			{
				return _medicalDatabase?.Veldalia.Execute(new GetMedicalVersionQuery());
			}
			catch (Exception ex)
			{
				_log.Error(ex);
			}

			return new MedicalVersion()
			{
				DatabaseBuild = "",
				DatabaseVersion = "",
				UpdateDate = DateTime.UtcNow
			};
		}

		private MedicalSys GetMedicalSysEntry(string snumId)
		{
			try
			{
				return _medicalDatabase?.Veldalia.Execute(new GetMedicalSysEntryQuery(""));
			}
			catch (Exception ex)
			{
				_log.Error(ex);
			}

			return new MedicalSys()
			{
				BusinessName = "",
				CityProvState = "",
				ClientId = "",
				Email = "",
				Phone = "",
				PostalZipCode = "",
				Snum = "",
				Street = "",
			};
		}

		private string GetFormattedVersion()
		{
			try
			{
				// Example: DatabaseVersion "12 P3" becomes "12.P3", then "12.3", and with
				// DatabaseBuild "45" the result is "12.3.45". A null DatabaseVersion throws inside
				// the try block, is logged, and gives "". A null Version gives just ".".
				var version = Version?.DatabaseVersion.Replace(" ", ".").Replace("P", "");
				var build = Version?.DatabaseBuild ?? "";
				return (version ?? "") + "." + build;
			}
			catch (Exception ex)
			{
				_log.Error(ex);
			}

			return "";
		}

		private MedicalInstallationSite GetInstallationSite()
		{
			try
			{
				return _medicalDatabase?.Veldalia.Execute(new GetMedicalInstallationSiteQuery());
			}
			catch (Exception ex)
			{
				_log.Error(ex);
			}

			// This default is cached by InstallationSite, so a failed query leaves SiteId empty
			// for the life of the object.
			return new MedicalInstallationSite()
			{
				Installed = false,
				SiteId = Guid.NewGuid(),
				CreationDateTime = DateTime.UtcNow
			};
		}

		private PortalSetting GetPortalSetting()
		{
			try
			{
				return _medicalDatabase?.Portal.Execute(new GetPortalSettingsQuery());
			}
			catch (Exception ex)
			{
				_log.Error(ex);
			}

			return new PortalSetting
			{
				Id = 0,
				ClientId = ""
			};
		}
	}
}
