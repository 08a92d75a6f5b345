/*
 * Password dialog: the PasswordChanged handler keeps the box's latest SecureString, OK copies it
 * to Password, and Cancel sets Password to null.
 */
using DevExpress.Xpf.Core;
using System.Security;
using System.Windows;

namespace Sensor_Service_Software.View
{
	/// <summary>
	/// Interaction logic for PasswordConfirmationView.xaml
	/// </summary>
	public partial class PasswordConfirmationView : ThemedWindow
	{
		public SecureString Password { get; set; }
		private SecureString _password;

		public PasswordConfirmationView(Theme selectedTheme)
		{
			InitializeComponent();

			ThemeManager.SetTheme(this, selectedTheme);
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			// If the box never changed, _password is still null, so pressing OK without typing
			// also yields null.
			Password = _password;
			this.Close();
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			Password = null;
			this.Close();
		}

		private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
		{
			_password = ((System.Windows.Controls.PasswordBox)sender).SecurePassword;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			passwordBox.Focus();
		}
	}
}
