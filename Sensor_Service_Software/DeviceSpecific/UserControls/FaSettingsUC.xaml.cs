/*
 * Code-behind for the FA settings page: after loading its XAML it sets a FaSettingsVM over the
 * given Modbus link as data context.
 */
using Sensor_Service_Software.DeviceSpecific.ViewModel;
using ModbusLib;
using System.Windows.Controls;

namespace Sensor_Service_Software.DeviceSpecific.UserControls
{
    /// <summary>
    /// Interaction logic for FaSettingsUC.xaml
    /// </summary>
    public partial class FaSettingsUC : UserControl
    {
        public FaSettingsUC(CsModbus modbus)
        {
            InitializeComponent();
            this.DataContext = new FaSettingsVM(modbus);
        }
    }
}
