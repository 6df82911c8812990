/*
 * Finds the environ.ini file the application should use, then reads and writes its keys through
 * the file-system abstraction. AutoDetectEnviron tries candidate folders in order through
 * SetFolder. SetFolder points the instance at a folder's environ.ini and accepts it only when the
 * file exists and names a SQL server. Each property maps to one key, so the path chosen here
 * decides every later read and write.
 */
using System.IO;
using ZalraTix.FileAccessLayer.Interface;
using ZalraTix.Install;
using ZalraTix.Registry;

namespace ZalraTix.FileAccessLayer
{
	/// <summary>
	/// Typed access to the VELDALIA section of environ.ini; every getter and setter reads or writes
	/// the file directly, with no caching.
	/// </summary>
	public class EnvironSettings : IEnvironSettings
	{
		private string _environFilePath;
		private readonly IVeldaliaFileSystem _io;

		public EnvironSettings(IVeldaliaFileSystem fileSystem, string settingsFolder = null)
		{
			// Without a folder, the path is the relative .\environ.ini, which does not depend on
			// where the executable lives.
			if (string.IsNullOrWhiteSpace(settingsFolder))
				settingsFolder = @".\";
			_environFilePath = Path.Combine(settingsFolder, "environ.ini");
			_io = fileSystem;
		}

		public static EnvironSettings AutoDetectEnviron(VeldaliaFileSystem fileSystem, string applicationFolder, LocalMachineRegistry registry)
		{
			var environSettings = new EnvironSettings(fileSystem);
			// Short-circuit order: the given folder, then the executable's folder, then the
			// product path from the registry. The first acceptable folder wins, and later
			// candidates are never read.
			var environIsFound = environSettings.SetFolder(applicationFolder) ||
				 environSettings.SetFolder(Path.GetDirectoryName(ApplicationFiles.AppPath)) ||
				 environSettings.SetFolder(registry.GetValue(@"SOFTWARE\ObbeBex\VELDALIADent", "ProductPath", ""));

			// A failed SetFolder leaves the path on the last candidate tried, so the fallback is a
			// fresh instance on the fixed folder. That fallback is used without checking that its
			// file exists.
			return environIsFound ? environSettings : new EnvironSettings(fileSystem, @"C:\VELDALIADent");
		}

		/// <summary>
		/// Directory part of the current file path; for example, C:\VELDALIADent for
		/// C:\VELDALIADent\environ.ini.
		/// </summary>
		public string SettingsFolder => string.IsNullOrWhiteSpace(_environFilePath) ? "" : Path.GetDirectoryName(_environFilePath);

		private bool SetFolder(string settingsFolder)
		{
			if (string.IsNullOrWhiteSpace(settingsFolder)) return false;
			_environFilePath = Path.Combine(settingsFolder, "environ.ini");
			// The path is assigned before these checks, so the SqlServerName read below queries
			// the candidate file.
			if (!_io.FileExists(_environFilePath)) return false;
			if (string.IsNullOrWhiteSpace(SqlServerName)) return false;
			return true;
		}

		public string SiteId
		{
			get => GetSetting("SITEID");
			set => SaveSetting("SITEID", value);
		}

		public string UtilityInstallDateTime
		{
			get => GetSetting("UTILITYINSTALLDATETIME");
			set => SaveSetting("UTILITYINSTALLDATETIME", value);
		}

		public string UseSystemAccount
		{
			get => GetSetting("USESYSTEMACCOUNT");
			set => SaveSetting("USESYSTEMACCOUNT", value);
		}

		public string LastRunDateTime
		{
			get => GetSetting("LASTRUNDATETIME");
			set => SaveSetting("LASTRUNDATETIME", value);
		}

		public string ClientId
		{
			get => GetSetting("CLIENTID");
			set => SaveSetting("CLIENTID", value);
		}

		public string BusinessName
		{
			get => GetSetting("BUSINESSNAME");
			set => SaveSetting("BUSINESSNAME", value);
		}

		/// <summary>
		/// Must be non-blank in a candidate file for SetFolder to accept that folder.
		/// </summary>
		public string SqlServerName
		{
			get => GetSetting("SQLSERVER");
			set => SaveSetting("SQLSERVER", value);
		}

		public string SqlVerName
		{
			get => GetSetting("SQLVERNAME");
			set => SaveSetting("SQLVERNAME", value);
		}

		public string SqlVerNumber
		{
			get => GetSetting("SQLVERNUMBER");
			set => SaveSetting("SQLVERNUMBER", value);
		}

		public string SqlVerLevel
		{
			get => GetSetting("SQLVERLEVEL");
			set => SaveSetting("SQLVERLEVEL", value);
		}

		public string SqlVerEdition
		{
			get => GetSetting("SQLVEREDITION");
			set => SaveSetting("SQLVEREDITION", value);
		}

		public string WinVerName
		{
			get => GetSetting("WINVERNAME");
			set => SaveSetting("WINVERNAME", value);
		}

		public string WinVerNumber
		{
			get => GetSetting("WINVERNUMBER");
			set => SaveSetting("WINVERNUMBER", value);
		}

		public string WinVerBuild
		{
			get => GetSetting("WINVERBUILD");
			set => SaveSetting("WINVERBUILD", value);
		}

		public string WinVerReleaseId
		{
			get => GetSetting("WINVERRELEASEID");
			set => SaveSetting("WINVERRELEASEID", value);
		}

		public string DatabasePrefix
		{
			// Stored under the CUSTOMERID key, not under a key named after the property.
			get => GetSetting("CUSTOMERID");
			set => SaveSetting("CUSTOMERID", value);
		}

		public string NativeTongue
		{
			get => GetSetting("NATIVETONGUE");
			set => SaveSetting("NATIVETONGUE", value);
		}

		public string Region
		{
			get => GetSetting("REGION");
			set => SaveSetting("REGION", value);
		}

		private string GetSetting(string settingName)
		{
			// Every call goes to disk. A missing key reads as whatever GetIniSetting returns for
			// it, which is an empty string with VeldaliaFileSystem.
			return _io.GetIniSetting(_environFilePath, "VELDALIA", settingName);
		}

		private void SaveSetting(string settingName, string value)
		{
			_io.SaveIniSetting(_environFilePath, "VELDALIA", settingName, value);
		}
	}
}
