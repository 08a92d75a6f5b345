/*
 * Data context for the KM settings page. General settings are always created over the raw link. A
 * signature that is not KM69 then adds a user offsets panel via KmModbus. For KM69 the page gets
 * FA system pressure and one-point calibration settings over a NorveMex wrapper instead.
 * Properties belonging to the branch that was not taken remain null.
 */
using ModbusLib;
using Sensor_Service_Software.FA5xx.ViewModel;
using Sensor_Service_Software.KM;
using Sensor_Service_Software.KM.ViewModel;
using Sensor_Service_Software.UserControls.ViewModel;
using SensorData;
using GalleVex;

namespace Sensor_Service_Software.DeviceSpecific.ViewModel
{
    public class KmSettingsVM
    {
        public KmSettingsVM(CsModbus modbus, uint codeSignature)
        {
            GeneralSettingsData = new GeneralSettingsVM(modbus);

            if (SensorType.GetType(codeSignature) != eType.KM69)
            {
                var kmModbus = new KmModbus(modbus);

                UserOffsetsData = new KmUserOffsetsVM(kmModbus, codeSignature);
            }
            else
            {
                var norveMex = new NorveMex(modbus);

                SystemPressureData = new FaSystemPressureVM(norveMex);
                OnePointCalibrationSettingsData = new FaOnePointCalibrationSettingsVM(norveMex);
            }
        }

        public GeneralSettingsVM GeneralSettingsData { get; set; }

        /// <summary>
        /// Null when the signature's type is KM69.
        /// </summary>
        public KmUserOffsetsVM UserOffsetsData { get; set; }

        /// <summary>
        /// This and OnePointCalibrationSettingsData are set only for KM69, and are null otherwise.
        /// </summary>
        public FaSystemPressureVM SystemPressureData { get; set; }

        public FaOnePointCalibrationSettingsVM OnePointCalibrationSettingsData { get; set; }
    }
}
