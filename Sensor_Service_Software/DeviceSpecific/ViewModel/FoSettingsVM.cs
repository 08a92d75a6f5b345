/*
 * Data context for the FO settings page. General settings use the raw Modbus link, while the oil
 * selection panel goes through a FoModbus wrapper. Both are exposed as properties.
 */
using ModbusLib;
using Sensor_Service_Software.FO5xx;
using Sensor_Service_Software.FO5xx.ViewModel;
using Sensor_Service_Software.UserControls.ViewModel;

namespace Sensor_Service_Software.DeviceSpecific.ViewModel
{
    public class FoSettingsVM
    {
        public FoSettingsVM(CsModbus modbus)
        {
            var foModbus = new FoModbus(modbus);

            GeneralSettingsData = new GeneralSettingsVM(modbus);
            OilSelectionData = new FoOilSelectionVM(foModbus);
        }

        public GeneralSettingsVM GeneralSettingsData { get; set; }

        public FoOilSelectionVM OilSelectionData { get; set; }
    }
}
