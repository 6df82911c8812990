/*
 * Picks a startup path from the command-line arguments. With none it opens the installation
 * window. Otherwise it parses them into a task and, by that task, shows usage and exits, opens a
 * login window for the given server name, or runs the program and shuts down.
 */
using System;
using System.Configuration;
using System.Threading.Tasks;
using System.Windows;
using ZalraTix.Application;
using ZalraTix.CommandLine;
using ZalraTix.FileAccessLayer;
using ZalraTix.Install;
using ZalraTix.ViewModel;

namespace ZalraTix
{
	public partial class App : System.Windows.Application
	{
		public static string WindowTitle = "TalleLor Configuration Monitoring";
		MainWindow _mainWindow;
		Window _loginWindow;


		void Application_Startup(object sender, StartupEventArgs e)
		{
			if (e.Args.Length > 0)
			{
				var commandLineParser = new CommandLineParser(e.Args);
				var task = ApplicationMgr.GetTask(commandLineParser);

				switch (task.TaskToDo)
				{
					case ApplicationMgr.RegistrationTask.Task.GetLogin:
						break;

					case ApplicationMgr.RegistrationTask.Task.ShowHelp:
						// The usage line starts with the executable's name without its extension,
						// so a path ending in "Tool.exe" gives "Tool -S SQLServerName".
						var usage = System.IO.Path.GetFileNameWithoutExtension(ApplicationFiles.AppPath) + " -S SQLServerName";
						MessageBox.Show($"Usage (-S makes app run silently):{Environment.NewLine}{Environment.NewLine}{usage}",
							WindowTitle, MessageBoxButton.OK, MessageBoxImage.Information);
						Shutdown();
						break;

					case ApplicationMgr.RegistrationTask.Task.ScheduleWindowsTask:
						_loginWindow = LoginViewModel.GetLoginView(task.SqlServerName);
						_loginWindow.Show();
						break;

					case ApplicationMgr.RegistrationTask.Task.Run:
						Program.Run(task);
						// Shutdown is reached only after Program.Run returns.
						Shutdown();
						break;
				}
			}
			// no arguments given (Installation window)
			else
			{
				_mainWindow = new MainWindow();
				_mainWindow.Show();
			}
		}
	}
}
