using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using ObbeBex.Medical.LabRetriever.BLL.Scheduler;
using ZalraTix.Application;
using ZalraTix.FileAccessLayer;
using ZalraTix.Install;
using ZalraTix.Scheduler;
using ZalraTix.Telemetry;

namespace ZalraTix.ViewModel
{
	/// <summary>
	/// Backs LoginWindow: asks which account the monitoring task runs under, schedules it, starts
	/// the first run and closes the window.
	/// </summary>
	public class LoginViewModel : INotifyPropertyChanged
	{
		private readonly string _sqlServerName;
		private readonly LoginWindow _view;
		private readonly RegistrationLog _log;
		private AccountType _accountType = AccountType.LocalSystem;

		public LoginViewModel(string sqlServerName, LoginWindow view)
		{
			_sqlServerName = sqlServerName;
			_view = view;
			_log = new RegistrationLog(new VeldaliaFileSystem(null));
			ScheduleCommand = new RelayCommand(o => Schedule());
		}

		/// <summary>
		/// Creates the login window bound to a new LoginViewModel for the server.
		/// </summary>
		public static Window GetLoginView(string sqlServerName)
		{
			var view = new LoginWindow();
			view.DataContext = new LoginViewModel(sqlServerName, view);
			return view;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

		public bool IsLocalSystem
		{
			get { return _accountType == AccountType.LocalSystem; }
			set { if (value) SetAccountType(AccountType.LocalSystem); }
		}

		public bool IsNetworkService
		{
			get { return _accountType == AccountType.NetworkService; }
			set { if (value) SetAccountType(AccountType.NetworkService); }
		}

		public bool IsWindowsUser
		{
			get { return _accountType == AccountType.WindowsUser; }
			set { if (value) SetAccountType(AccountType.WindowsUser); }
		}

		public string DomainName { get; set; }

		public string UserName { get; set; }

		public ICommand ScheduleCommand { get; }

		private void SetAccountType(AccountType accountType)
		{
			_accountType = accountType;
			OnPropertyChanged(nameof(IsLocalSystem));
			OnPropertyChanged(nameof(IsNetworkService));
			OnPropertyChanged(nameof(IsWindowsUser));
		}

		/// <summary>
		/// A failure is logged and shown, and the window stays open for another try.
		/// </summary>
		private void Schedule()
		{
			if (_accountType == AccountType.WindowsUser && string.IsNullOrWhiteSpace(UserName))
			{
				MessageBox.Show("Please enter the Windows user name", App.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			try
			{
				var credentials = new ScheduledTaskLoginCredentials
				{
					AccountType = _accountType,
					DomainName = DomainName,
					UserName = UserName,
					PasswordBox = _view.PasswordInput
				};
				var arguments = "-S \"" + _sqlServerName + "\"";

				IAppScheduler scheduler = new AppScheduler();
				scheduler.CreateDefaultAppSchedule(ApplicationFiles.AppPath, arguments, credentials);

				var settings = new EnvironSettings(_log.FileSystem);
				settings.UseSystemAccount = (_accountType != AccountType.WindowsUser).ToString();

				// A system account can't be logged on to from here, so its first run starts as the
				// current user.
				ExecutableLauncher.Start(ApplicationFiles.AppPath, arguments, _accountType == AccountType.WindowsUser ? credentials : null);

				new AzureEventHub(_log).SendSchedulingStatus(new TelemetrySite(_log));
				_view.Close();
			}
			catch (Exception exception)
			{
				_log.Error(exception);
				MessageBox.Show(exception.Message, App.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
	}
}
