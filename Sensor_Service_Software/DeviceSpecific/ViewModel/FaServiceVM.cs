/*
 * Data context for the FA service page. From one Modbus link, the constructor builds every panel
 * view model and exposes each through a property, so the page can bind its panels to them by name.
 * Each panel is created exactly once, when the page's view model is built. The selected theme only
 * reaches the humidity calibration panel.
 */
using ModbusLib;
using MvvmFoundation.Wpf;
using Sensor_Service_Software.FA5xx.ViewModel;
using GalleVex;
using DevExpress.Xpf.Core;

namespace Sensor_Service_Software.DeviceSpecific.ViewModel
{
    public class FaServiceVM : ObservableObject
    {
        public FaServiceVM(CsModbus modbus, Theme selectedTheme)
        {
            // All seven panel view models share this single NorveMex wrapper.
            var norveMex = new NorveMex(modbus);

            FilterGradeData = new FaFilterGradeVM(norveMex);
            // Of the seven panels, only this one takes the theme, which comes from FaServiceUC's
            // constructor argument.
            HumidityCalibrationData = new FaHumidityCalibrationVM(norveMex, selectedTheme);
            AmbientTemperatureData = new FaAmbientTemperatureVM(norveMex);
            AnalogOutputCalibrationData = new FaAnalogOutputCalibrationVM(norveMex);
            FaAutoCalibrationBoundaryData = new FaAutoCalibrationBoundaryVM(norveMex);
            FaStandardOffsetData = new FaStandardOffsetVM(norveMex);
            FaOnePointCalibrationData = new FaOnePointCalibrationVM(norveMex);
        }

        public FaFilterGradeVM FilterGradeData { get; set; }

        public FaHumidityCalibrationVM HumidityCalibrationData { get; set; }

        public FaAmbientTemperatureVM AmbientTemperatureData { get; set; }

        public FaAnalogOutputCalibrationVM AnalogOutputCalibrationData { get; set; }

        public FaAutoCalibrationBoundaryVM FaAutoCalibrationBoundaryData { get; set; }

        public FaStandardOffsetVM FaStandardOffsetData { get; set; }

        public FaOnePointCalibrationVM FaOnePointCalibrationData { get; set; }
    }
}
