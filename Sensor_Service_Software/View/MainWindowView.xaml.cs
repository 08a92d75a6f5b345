/*
 * Each constructor passes its arguments on to the matching MainWindowVM constructor and allows
 * infinite grid size. NumericOnly filters typed text to digits. Loaded broadcasts a message
 * through App.Messenger.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Sensor_Service_Software.ViewModel;

namespace Sensor_Service_Software.View
{
	/// <summary>
	/// Interaction logic for MainWindowView.xaml
	/// </summary>
	public partial class MainWindowView : ThemedWindow
	{
		public MainWindowView()
		{
			InitializeComponent();
			DataContext = new MainWindowVM();
			DataControlBase.AllowInfiniteGridSize = true;
		}
		
		public MainWindowView(string ipAddress)
		{
			InitializeComponent();
			DataContext = new MainWindowVM(ipAddress);
			DataControlBase.AllowInfiniteGridSize = true;
		}

		public MainWindowView(string comPort, byte id)
		{
			InitializeComponent();
			DataContext = new MainWindowVM(comPort, id);
			DataControlBase.AllowInfiniteGridSize = true;
		}

		private void NumericOnly(object sender, TextCompositionEventArgs e)
		{
			// Setting Handled cancels the input, e.g. "7" passes while "a" or "-" is blocked.
			e.Handled = ContainsNonDigit(e.Text);
		}

		private static bool ContainsNonDigit(string str)
		{
			var reg = new Regex("[^0-9]");
			return reg.IsMatch(str);
		}

		private void ThemedWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// Colleagues registered for this message string run once the window has loaded.
			App.Messenger.NotifyColleagues("MainWindowView_Loaded");
		}
	}
}
