/*
 * Themed About window whose content binds to an AboutVM built from the given branding and
 * assembly; the Close button only closes it.
 */
using DevExpress.Xpf.Core;
using Sensor_Service_Software.Sensor;
using Sensor_Service_Software.ViewModel;
using System.Reflection;
using System.Windows;

namespace Sensor_Service_Software.View
{
	public partial class AboutView : ThemedWindow
	{
		public AboutView(Theme selectedTheme, Branding branding, Assembly assembly)
		{
			InitializeComponent();

			ThemeManager.SetTheme(this, selectedTheme);
			DataContext = new AboutVM(branding, assembly);
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
