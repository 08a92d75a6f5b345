/*
 * Opens a themed window for manual humidity calibration of one sensor point and binds it to a new
 * view model for that sensor and point. It closes itself whenever a "CalibrationClose" message
 * arrives on the application messenger.
 */
using DevExpress.Xpf.Core;
using GalleVex;
using Sensor_Service_Software.FA5xx.Model;

namespace Sensor_Service_Software.Fa5xx.View
{
	/// <summary>
	/// Interaction logic for FaManualHumidityCalibrationView.xaml
	/// </summary>
	public partial class FaManualHumidityCalibrationView : ThemedWindow
	{
		public FaManualHumidityCalibrationView(NorveMex sensor, SensorCalibrationPoint calibrationPoint, Theme selectedTheme)
		{
			InitializeComponent();
            ThemeManager.SetTheme(this, selectedTheme);
            DataContext = new FA5xx.ViewModel.FaManualHumidityCalibrationVM(sensor, calibrationPoint);
            App.Messenger.Register("CalibrationClose", new System.Action(CloseView));
		}

        private void CloseView()
        {
            Close();
        }
	}
}
