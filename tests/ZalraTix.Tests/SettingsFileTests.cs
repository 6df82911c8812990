/*
 * These tests run against the real disk and the 64-bit local-machine registry view. Each test gets
 * a new instance, so the constructor makes a fresh temporary folder and Dispose then removes the
 * product registry key and that folder. WriteEnviron puts an environ.ini into a named subfolder
 * and returns the subfolder. SetProductPath writes the ProductPath value that LocalMachineRegistry
 * and AutoDetectEnviron read back, which needs write access under HKLM.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;
using ZalraTix.FileAccessLayer;
using ZalraTix.Install;
using ZalraTix.Registry;

namespace ZalraTix.Tests
{
	/// <summary>
	/// environ.ini read through VeldaliaFileSystem and the kernel32 stand-in, the installation's
	/// files and settings, and the registry that points at an installation.
	/// </summary>
	public class SettingsFileTests : IDisposable
	{
		private const string ProductKey = @"SOFTWARE\ObbeBex\VELDALIADent";
		/// <summary>
		/// The GUID suffix keeps each test's folder separate, so leftovers from one test can't
		/// satisfy another.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "zalratix-" + Guid.NewGuid());

		public SettingsFileTests()
		{
			Directory.CreateDirectory(_folder);
		}

		public void Dispose()
		{
			using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
			{
				// Passing false means no exception is thrown when a test never created the key.
				localMachine.DeleteSubKeyTree(ProductKey, false);
			}
			// The recursive delete also removes the installed program files and every environ.ini.
			Directory.Delete(_folder, true);
		}

		private string WriteEnviron(string name, string contents)
		{
			var folder = Path.Combine(_folder, name);
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "environ.ini"), contents);
			return folder;
		}

		private static void SetProductPath(string productPath)
		{
			using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
			using (var product = localMachine.CreateSubKey(ProductKey))
			{
				// CreateSubKey opens the key if it already exists, so a second call overwrites the
				// value, which the last test relies on.
				product.SetValue("ProductPath", productPath);
			}
		}

		[Fact]
		public void EnvironSettingsReadsTheIniWithWindowsRules()
		{
			// The first section's SITEID must be ignored. Section and key names must match
			// regardless of case and surrounding spaces, values are trimmed, and a 300-character
			// value comes back cut to 254 characters.
			var folder = WriteEnviron("read", "[Other]\nSITEID=wrong\n[ veldalia ]\n  siteid =  abc  \nBUSINESSNAME=" + new string('x', 300) + "\n");
			var settings = new EnvironSettings(new VeldaliaFileSystem(), folder);

			Assert.Equal("abc", settings.SiteId);
			Assert.Equal(254, settings.BusinessName.Length);
			Assert.Equal("", settings.ClientId);
			// A folder with no environ.ini gives empty strings rather than an exception.
			Assert.Equal("", new EnvironSettings(new VeldaliaFileSystem(), Path.Combine(_folder, "none")).SiteId);
		}

		[Fact]
		public void LocalMachineRegistryReadsAValueOrGivesTheDefault()
		{
			SetProductPath(_folder);
			var registry = new LocalMachineRegistry(null);

			Assert.Equal(_folder, registry.GetValue(ProductKey, "ProductPath"));
			Assert.Equal("none", registry.GetValue(ProductKey, "Missing", "none"));
			// The default is returned for a missing subkey as well as for a missing value.
			Assert.Equal("none", registry.GetValue(ProductKey + @"\Missing", "ProductPath", "none"));
		}

		[Fact]
		public void InstallationCopiesTheProgramAndWritesItsSettings()
		{
			var applicationFiles = new ApplicationFiles();
			var installFolder = Path.Combine(_folder, "install");

			var settingsFolder = applicationFiles.InstallTo(installFolder);
			var environSettings = new EnvironSettings(new VeldaliaFileSystem(installFolder), settingsFolder);
			environSettings.ClientId = "C1234";
			environSettings.BusinessName = "Smile Dental";
			environSettings.SiteId = "site-1";
			environSettings.UtilityInstallDateTime = "2024/03/10 09:30:00";
			environSettings.LastRunDateTime = "";

			Assert.True(File.Exists(Path.Combine(settingsFolder, ApplicationFiles.AppFullName)));
			Assert.True(File.Exists(Path.Combine(settingsFolder, "EntityFramework.dll")));
			Assert.Equal("C1234", environSettings.ClientId);
			Assert.Equal("Smile Dental", environSettings.BusinessName);
			Assert.Equal("site-1", environSettings.SiteId);
			Assert.Equal("2024/03/10 09:30:00", environSettings.UtilityInstallDateTime);
			Assert.Equal("", environSettings.LastRunDateTime);

			// Installing into the folder the program runs from copies nothing.
			var runningFolder = Path.GetDirectoryName(ApplicationFiles.AppPath);
			// When nothing is copied, InstallTo still returns the target folder.
			Assert.Equal(runningFolder, applicationFiles.InstallTo(runningFolder));
		}

		[Fact]
		public void AutoDetectEnvironTakesTheFirstFolderThatNamesASqlServer()
		{
			var fileSystem = new VeldaliaFileSystem();
			var registry = new LocalMachineRegistry(null);
			var given = WriteEnviron("given", "[VELDALIA]\nSQLSERVER=PC\\SQL\n");
			var withoutServer = WriteEnviron("without", "[VELDALIA]\nSITEID=abc\n");
			var product = WriteEnviron("product", "[VELDALIA]\nSQLSERVER=PC\n");
			SetProductPath(product);

			Assert.Equal(given, EnvironSettings.AutoDetectEnviron(fileSystem, given, registry).SettingsFolder);
			// This folder has no SQLSERVER entry, so the folder named by ProductPath is chosen.
			Assert.Equal(product, EnvironSettings.AutoDetectEnviron(fileSystem, withoutServer, registry).SettingsFolder);

			SetProductPath("");
			// With an empty ProductPath, the fixed default folder is used. The expected value is
			// built from the ini path the same way the folder is.
			Assert.Equal(Path.GetDirectoryName(Path.Combine(@"C:\VELDALIADent", "environ.ini")), EnvironSettings.AutoDetectEnviron(fileSystem, withoutServer, registry).SettingsFolder);
		}
	}
}
