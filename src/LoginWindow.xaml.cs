using System.Windows;

namespace ZalraTix
{
	/// <summary>
	/// Interaction logic for LoginWindow.xaml; its LoginViewModel does the work.
	/// </summary>
	public partial class LoginWindow : Window
	{
		public LoginWindow()
		{
			InitializeComponent();
		}
	}
}
