using DevExpress.Xpf.Core;
using Sensor_Service_Software.ViewModel;

namespace Sensor_Service_Software.View
{
	/// <summary>
	/// Interaction logic for SensorUpdateView.xaml
	/// </summary>
	public partial class SensorUpdateView : ThemedWindow
	{
		/// <summary>
		/// Takes the Modbus link and factory data from an already connected sensor.
		/// </summary>
		public SensorUpdateView(Sensor.CS_Sensor sensor, Model.SettingsDataViewModel settings, Theme selectedTheme)
		{
			InitializeComponent();

			ThemeManager.SetTheme(this, selectedTheme);
			DataContext = new SensorUpdateVM(sensor.Modbus, settings, sensor.FactoryData);
		}

		/// <summary>
		/// For callers that hold a Modbus connection and factory data but no sensor object.
		/// </summary>
		public SensorUpdateView(ModbusLib.CsModbus modbus, Model.SettingsDataViewModel settings, Theme selectedTheme, SensorData.FactoryData factoryData)
		{
			InitializeComponent();

			ThemeManager.SetTheme(this, selectedTheme);
			DataContext = new SensorUpdateVM(modbus, settings, factoryData);
		}

		/// <summary>
		/// The file control tells of a chosen file by an event; the view model checks it.
		/// </summary>
		private void OpenFileDialogCtrl_OnFileOpened(object sender, System.EventArgs e)
		{
			((ViewModel.SensorUpdateVM)DataContext).OnFileOpenedCommand.Execute(null);
		}
	}
}
