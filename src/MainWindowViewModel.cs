/*
 * Backs the installation window. The constructor queues detection of an existing install, which
 * fills the folder, server name and customer id. Each assigned server name starts a background
 * connection test whose result is cached per upper-cased name. The install command is enabled only
 * when the cached state for the current name is Connected. InstallUtility validates input,
 * installs files, writes settings, launches the installed program with -S and -W, marks completion
 * and closes the view.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using ZalraTix.Customer;
using ZalraTix.FileAccessLayer;
using ZalraTix.Install;
using ZalraTix.Registry;
using static ZalraTix.App;

namespace ZalraTix
{
	public class MainWindowViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// These start without a log folder and are rebuilt over the chosen folder inside
		/// InstallUtility, so later failures are logged there.
		/// </summary>
		VeldaliaFileSystem _fileSystem;
		ApplicationFiles _applicationFiles;
		RegistrationLog _log;
		Window _view;

		#region Status messages
		public const string CaptionBarApplicationTitle = 	    "TalleLor Configuration Verification";
		public const string InitiatingConfigurationVerification = "Initiating configuration verification ...";
		public const string InstallingPleaseWait = 				"Installing. Please wait ...";
		public const string CopyFilesFromPreviousUtilityFolder =  "Copy files from previous utility folder ...";
		public const string RemovePreviousUtilityFolder = 		"Remove previous utility folder ...";
		public const string InstallingApplicationDllFiles = 	"Installing application dll files ...";
		public const string InstallingApplicationExeFiles = 	"Installing application exe files ...";
		public const string UpdatingIniFileWithUserEnteredInformation = "Updating ini file with user entered information ...";
		public const string SetupIsComplete = "Success!\r\n\r\nShould CV discover potential issues, we will contact you.";
		public const string Error = 	"Error";
		public const string SetupIsCompleteWithErrors  = "Configuration Verifier did not run.\r\n\r\nPlease re-run or contact VELDALIA support.";
		#endregion

		#region Client Properties
		string _applicationFolder;
		string _sqlServerName;
		string _customerId;
		string _businessName;

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

		private bool _readyToEdit = true;
		#endregion

		enum SqlServerCheckState { Connecting, Connected, UnableToConnect}
		/// <summary>
		/// Keyed by upper-cased server name. Entries are never removed, so a name's first result
		/// stays for the window's lifetime and a name that failed is not tested again.
		/// </summary>
		ConcurrentDictionary<string, SqlServerCheckState> _sqlServerCheckMap = new ConcurrentDictionary<string, SqlServerCheckState>();

		public MainWindowViewModel(Window view)
		{
			_view = view;
			_fileSystem = new VeldaliaFileSystem(appLogFolder:null);
			_log = new RegistrationLog(_fileSystem,deleteOldLogFile:true);
			_applicationFiles = new ApplicationFiles();

			InstallCommand = new RelayCommand(
				o => InstallUtility(),
				x => CanExecuteInstallUtility());

			// These assignments go through the setters, so an empty name also gets a cache entry;
			// CanExecuteInstallUtility rejects blank names before any lookup.
			ApplicationFolder = "";
			SqlServerName = "";
#pragma warning disable 4014
			System.Windows.Application.Current.Dispatcher.InvokeAsync(AutoDetectInstallation);
#pragma warning restore 4014
		}

		/// <summary>
		/// Read by MainWindow when closing; set only after ScheduleMonitoring returns without
		/// throwing.
		/// </summary>
		public bool InstallationComplete { get; set; }
		#region Client Properties

		public string ApplicationFolder
		{
			get { return _applicationFolder;}
			set { _applicationFolder = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ApplicationFolder"));
			}
		}

		public bool ReadyToEdit
		{
			get { return _readyToEdit;}
			set { _readyToEdit = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ReadyToEdit"));
			}
		}

		public string SqlServerName
		{
			get { return _sqlServerName;}
			set { _sqlServerName = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SqlServerName"));
				// Every assigned value, including the "checking ..." placeholder, starts or reuses
				// a cached connection check.
				InitiateSqlServerCheck(_sqlServerName);
			}
		}

		private string _statusMessage;
		public string StatusMessage
		{
			get { return _statusMessage;}
			// The dispatcher is pumped before the change is raised, so queued UI work can run
			// while InstallUtility holds the UI thread.
			set { _statusMessage = value; DoEvents();
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StatusMessage"));
			}
		}

		public string CustomerId
		{
			get { return _customerId;}
			set { _customerId = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CustomerId"));
			}
		}

		public string BusinessName
		{
			get { return _businessName;}
			set { _businessName = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BusinessName"));
			}
		}
		#endregion

		void InitiateSqlServerCheck(string sqlServerName)
		{
			// Upper-casing makes "sql01" and "SQL01" share one entry.
			sqlServerName = sqlServerName.ToUpper();

			if (_sqlServerCheckMap.ContainsKey(sqlServerName)) return;

			_sqlServerCheckMap[sqlServerName] = SqlServerCheckState.Connecting;
			// The test runs on the thread pool. Until it completes, the state stays Connecting and
			// install remains disabled.
			Task.Run(async () => await AttemptSqlServerConnection(sqlServerName));
		}

		private async Task AttemptSqlServerConnection(string sqlServerName)
		{
			var canConnect = await SqlServerProduct.CanConnectToSqlServerAsync(sqlServerName);
			_sqlServerCheckMap[sqlServerName] = canConnect ? SqlServerCheckState.Connected : SqlServerCheckState.UnableToConnect;
		}

		public System.Windows.Input.ICommand InstallCommand { get; set; }

		private bool CanExecuteInstallUtility()
		{
			if (string.IsNullOrWhiteSpace(SqlServerName)) return false;

			var sqlServerName = SqlServerName.ToUpper();
			// Both Connecting and UnableToConnect disable install; only a finished, successful
			// test for this exact upper-cased name enables it.
			return _sqlServerCheckMap.ContainsKey(sqlServerName) &&
			       _sqlServerCheckMap[sqlServerName] == SqlServerCheckState.Connected;
		}

		public static void ShowSuccessDialog()
		{
			MessageBox.Show(
				SetupIsComplete,
				CaptionBarApplicationTitle,
				MessageBoxButton.OK,
				MessageBoxImage.Information);
		}

		public static void ShowFailureDialog()
		{
			MessageBox.Show(
				SetupIsCompleteWithErrors,
				CaptionBarApplicationTitle,
				MessageBoxButton.OK,
				MessageBoxImage.Error);
		}

		public void InstallUtility()
		{
			try
			{
				// The finally block clears the cursor and status on every exit, including the
				// validation return.
				Mouse.OverrideCursor = Cursors.Wait;
				StatusMessage = InstallingPleaseWait;
				DoEvents();

				#region ValidateInputs
				// Validation errors get their own message box and an early return, with no
				// logging; the outer catch handles failures during the install itself.
				try
				{
					if (string.IsNullOrWhiteSpace(ApplicationFolder))
					{
						throw new Exception("Please specify a valid application folder");
					}
					else
					{
						// The trimmed value is stored back through the setter, so the window shows
						// the folder that is actually used.
						ApplicationFolder = ApplicationFolder.Trim();
						Path.GetFullPath(ApplicationFolder); // force exception if invalid path
					}

					if (string.IsNullOrWhiteSpace(SqlServerName))
					{
						throw new Exception("Please specify a SQL Server name");
					}
				}
				catch (Exception exception)
				{
					MessageBox.Show(exception.Message,
					                CaptionBarApplicationTitle,
					                MessageBoxButton.OK,
					                MessageBoxImage.Error);
					return;
				}
				#endregion

				_fileSystem = new VeldaliaFileSystem(ApplicationFolder);
				_log = new RegistrationLog(_fileSystem,deleteOldLogFile:true);

				// The returned settings folder serves both the settings object and the installed
				// executable's path.
				var settingsFolder = _applicationFiles.InstallTo(ApplicationFolder);
				
				var environSettings = new EnvironSettings(_fileSystem,settingsFolder);

				environSettings.ClientId = CustomerId;
				environSettings.BusinessName = BusinessName;
				// A non-blank SiteId that is already present is kept; a new GUID is made only when
				// it is blank.
				if (string.IsNullOrWhiteSpace(environSettings.SiteId))
					environSettings.SiteId = Guid.NewGuid().ToString();
				// The invariant culture keeps the "/" and ":" separators fixed; a custom format
				// would otherwise take them from the user's locale.
				environSettings.UtilityInstallDateTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
				environSettings.LastRunDateTime = "";

				string installedAppFilePath = Path.Combine(settingsFolder, ApplicationFiles.AppFullName);

				ScheduleMonitoring(installedAppFilePath);
				// This is set before Close so the closing handler does not show the failure
				// dialog.
				InstallationComplete = true;
				_view.Close();
			}
			catch (Exception exception)
			{
				// InstallationComplete stays false here, so closing the window afterwards shows
				// the failure dialog again.
				StatusMessage = Error;
				DoEvents();
				_log.Error(exception);
				_log.Info(SetupIsCompleteWithErrors);

				MessageBox.Show(SetupIsCompleteWithErrors,
					CaptionBarApplicationTitle,
					MessageBoxButton.OK,
					MessageBoxImage.Error);
			}
			finally
			{
				Mouse.OverrideCursor = null;
				StatusMessage = "";
			}
		}

		public void ScheduleMonitoring(string installedAppFilePath)
		{
			// Quotes are stripped and trailing backslashes trimmed, because a backslash before the
			// closing quote would escape it in Windows argument parsing. For example, my"srv\
			// becomes "mysrv".
			var quotedSqlServerName = "\"" + (SqlServerName ?? "").Replace("\"", "").TrimEnd('\\') + "\"";

			var processStartInfo = new System.Diagnostics.ProcessStartInfo (){
				FileName = installedAppFilePath,
				Arguments = $"-S {quotedSqlServerName} -W",
				WorkingDirectory = Path.GetDirectoryName(installedAppFilePath)
			};

			// The process is not waited on. Start may return null, hence the ?.; disposing
			// releases only the handle and leaves the child running.
			System.Diagnostics.Process.Start(processStartInfo)?.Dispose();
		}

		private async Task AutoDetectInstallation()
		{
			// Editing is disabled while detection runs and is re-enabled at the end.
			ReadyToEdit = false;

			// show progress while checking
			const string checking = "checking ...";
			SqlServerName = checking;
			CustomerId = checking;

			var sqlServerProduct = await AutoDetectInstallationFromApplicationFolder(applicationFolder:"");
			// A null product, or one that does not exist, counts as no installation found.
			var sqlServerProductExists = sqlServerProduct?.Exists ?? false; 

			SqlServerName = sqlServerProductExists ? sqlServerProduct.SqlServerName : "";
			CustomerId =  string.IsNullOrWhiteSpace(sqlServerProduct?.ClientId) ? "" : sqlServerProduct.ClientId;
			
			ReadyToEdit = true;
		}

		async Task<SqlServerProduct> AutoDetectInstallationFromApplicationFolder(string applicationFolder)
		{
			SqlServerProduct sqlServerProduct;

			LocalMachineRegistry localMachineRegistry = new LocalMachineRegistry(_log);
			EnvironSettings environSettings = null;

			// if we can create a environSettings object, then we can show the settings folder
			try
			{
				environSettings = EnvironSettings.AutoDetectEnviron(_fileSystem, applicationFolder, localMachineRegistry);
				// An explicit folder wins; with the empty string passed by AutoDetectInstallation,
				// the detected SettingsFolder is shown.
				ApplicationFolder = string.IsNullOrWhiteSpace(applicationFolder) ? environSettings.SettingsFolder : applicationFolder;
			}
			catch (Exception)
			{   // show the default
				// Any detection failure falls back to this default folder, with a settings object
				// over it, so SQL Server detection still has input.
				ApplicationFolder = @"C:\TalleLor";
				environSettings = new EnvironSettings(_fileSystem,ApplicationFolder);
			}

			try
			{
				sqlServerProduct = await SqlServerProduct.AutoDetectSqlServer(environSettings, localMachineRegistry);
			}
			catch (Exception)
			{
				// On failure an empty product is returned; AutoDetectInstallation then sets the
				// server name from it anyway.
				SqlServerName = "";
				sqlServerProduct = new SqlServerProduct();
			}

			return sqlServerProduct;
		}

		#region thread helper methods

		static void DoEvents()
		{
			// Invoking an empty delegate at Background priority blocks until higher-priority
			// queued work, such as rendering and input, has run, so status text repaints during
			// the synchronous install.
			System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate {}));
		}
		#endregion
	}
}
