/*
 * Hosts the installation view: it binds a new MainWindowViewModel once loaded, and on closing
 * shows the failure dialog unless install finished.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ZalraTix
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();
		}

		void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.DataContext = new MainWindowViewModel(this);
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// See whether we call ShowFailureDialog
			var mainWindowViewModel = this.DataContext as MainWindowViewModel;

			// The "is false" test skips the dialog when DataContext is null, as when the window
			// closes before loading.
			if (mainWindowViewModel?.InstallationComplete is false)
				MainWindowViewModel.ShowFailureDialog();
		}
	}
}
