/*
 * Data context for the KM service page, whose panel set depends on the sensor type decoded from
 * the code signature. A KM69 signature gets the same seven FA panels as FaServiceVM, over one
 * NorveMex wrapper. Any other type gets only the factory offsets panel, over a KmModbus wrapper
 * that also receives the signature. Properties belonging to the branch that was not taken stay
 * null, so the page must only show panels whose data is set.
 */
using ModbusLib;
using Sensor_Service_Software.FA5xx.ViewModel;
using Sensor_Service_Software.KM;
using Sensor_Service_Software.KM.ViewModel;
using SensorData;
using GalleVex;
using DevExpress.Xpf.Core;

namespace Sensor_Service_Software.DeviceSpecific.ViewModel
{
    internal class KmServiceVM
    {
        public KmServiceVM(CsModbus modbus, uint codeSignature, Theme selectedTheme)
        {
            // Example: a signature that SensorType maps to KM69 takes the else branch, leaving
            // FactoryOffsetsData null.
            if (SensorType.GetType(codeSignature) != eType.KM69)
            {
                var kmModbus = new KmModbus(modbus);

                FactoryOffsetsData = new KmFactoryOffsetsVM(kmModbus, codeSignature);
            }
            else
            {
                // Same FA panel set as FaServiceVM, all sharing one NorveMex wrapper.
                var norveMex = new NorveMex(modbus);

                FilterGradeData = new FaFilterGradeVM(norveMex);
                HumidityCalibrationData = new FaHumidityCalibrationVM(norveMex, selectedTheme);
                AmbientTemperatureData = new FaAmbientTemperatureVM(norveMex);
                AnalogOutputCalibrationData = new FaAnalogOutputCalibrationVM(norveMex);
                FaAutoCalibrationBoundaryData = new FaAutoCalibrationBoundaryVM(norveMex);
                FaStandardOffsetData = new FaStandardOffsetVM(norveMex);
                FaOnePointCalibrationData = new FaOnePointCalibrationVM(norveMex);
            }
        }

        /// <summary>
        /// Set only when the type is not KM69, and null otherwise.
        /// </summary>
        public KmFactoryOffsetsVM FactoryOffsetsData { get; set; }

        /// <summary>
        /// This and the six FA properties below are set only for KM69, and are null otherwise.
        /// </summary>
        public FaFilterGradeVM FilterGradeData { get; set; }

        public FaHumidityCalibrationVM HumidityCalibrationData { get; set; }

        public FaAmbientTemperatureVM AmbientTemperatureData { get; set; }

        public FaAnalogOutputCalibrationVM AnalogOutputCalibrationData { get; set; }

        public FaAutoCalibrationBoundaryVM FaAutoCalibrationBoundaryData { get; set; }

        public FaStandardOffsetVM FaStandardOffsetData { get; set; }

        public FaOnePointCalibrationVM FaOnePointCalibrationData { get; set; }
    }
}
