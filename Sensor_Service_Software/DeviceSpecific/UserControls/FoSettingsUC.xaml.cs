/*
 * Code-behind for the FO settings page: after InitializeComponent it sets a FoSettingsVM over the
 * given Modbus link as data context.
 */
using Sensor_Service_Software.DeviceSpecific.ViewModel;
using ModbusLib;
using System.Windows.Controls;

namespace Sensor_Service_Software.DeviceSpecific.UserControls
{
    /// <summary>
    /// Interaction logic for FoSettingsUC.xaml
    /// </summary>
    public partial class FoSettingsUC : UserControl
    {
        public FoSettingsUC(CsModbus modbus)
        {
            InitializeComponent();
            this.DataContext = new FoSettingsVM(modbus);
        }
    }
}
