/*
 * Data context for the FA settings page. The constructor wraps the link in one NorveMex and
 * creates three panel view models, which the page binds to through properties. Because
 * GeneralSettingsVM takes the CsModbus itself, it does not share the FA wrapper, so this class can
 * also be reused by the KM and FO settings pages.
 */
using ModbusLib;
using MvvmFoundation.Wpf;
using Sensor_Service_Software.FA5xx.ViewModel;
using Sensor_Service_Software.UserControls.ViewModel;
using GalleVex;

namespace Sensor_Service_Software.DeviceSpecific.ViewModel
{
    public class FaSettingsVM : ObservableObject
    {
        public FaSettingsVM(CsModbus modbus)
        {
            var norveMex = new NorveMex(modbus);

            // General settings take the raw link; the other two share the NorveMex wrapper.
            GeneralSettingsData = new GeneralSettingsVM(modbus);
            SystemPressureData = new FaSystemPressureVM(norveMex);
            OnePointCalibrationSettingsData = new FaOnePointCalibrationSettingsVM(norveMex);
        }

        public GeneralSettingsVM GeneralSettingsData { get; set; }

        public FaSystemPressureVM SystemPressureData { get; set; }

        public FaOnePointCalibrationSettingsVM OnePointCalibrationSettingsData { get; set; }
    }
}
