/*
 * Data context for the FO service page: one FoModbus wrapper over the given link is shared by the
 * calibration and oil parameter panel view models, which are exposed as properties.
 */
using ModbusLib;
using Sensor_Service_Software.FO5xx;
using Sensor_Service_Software.FO5xx.ViewModel;
using Sensor_Service_Software.OI5xx.ViewModel;

namespace Sensor_Service_Software.DeviceSpecific.ViewModel
{
    public class FoServiceVM
    {
        public FoServiceVM(CsModbus modbus)
        {
            var foModbus = new FoModbus(modbus);

            CalibrationData = new FoCalibrationVM(foModbus);
            OilParameterData = new FoOilParameterVM(foModbus);
        }

        public FoOilParameterVM OilParameterData { get; set; }

        public FoCalibrationVM CalibrationData { get; set; }
    }
}
