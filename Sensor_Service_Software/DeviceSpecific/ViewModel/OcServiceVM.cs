using ModbusLib;
using OcModbusLib;
using Sensor_Service_Software.FA5xx.ViewModel;
using Sensor_Service_Software.Oc.ViewModel;
using GalleVex;

namespace Sensor_Service_Software.DeviceSpecific.ViewModel
{
    public class OcServiceVM
    {
        public OcServiceVM(CsModbus modbus)
        {
            // Analog output calibration goes through NorveMex; the two Oc panels share a separate
            // OcModbus wrapper over the same link.
            var norveMex = new NorveMex(modbus);

            AnalogOutputCalibrationData = new FaAnalogOutputCalibrationVM(norveMex);

            var ocModbus = new OcModbus(modbus);

            OcCalibrationData = new OcCalibrationVM(ocModbus);
            OcCalibrationAdjustmentData = new OcCalibrationAdjustmentVM(ocModbus);
        }

        public FaAnalogOutputCalibrationVM AnalogOutputCalibrationData { get; set; }

        public OcCalibrationVM OcCalibrationData { get; set; }

        public OcCalibrationAdjustmentVM OcCalibrationAdjustmentData { get; set; }
    }
}
