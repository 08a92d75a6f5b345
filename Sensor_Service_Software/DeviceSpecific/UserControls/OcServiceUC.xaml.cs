/*
 * Code-behind for the Oc service page: it loads its XAML, then binds it to a new OcServiceVM built
 * over the Modbus link.
 */
using Sensor_Service_Software.DeviceSpecific.ViewModel;
using ModbusLib;
using System.Windows.Controls;

namespace Sensor_Service_Software.DeviceSpecific.UserControls
{
    /// <summary>
    /// Interaction logic for OcServiceUC.xaml
    /// </summary>
    public partial class OcServiceUC : UserControl
    {
        public OcServiceUC(CsModbus modbus)
        {
            InitializeComponent();
            this.DataContext = new OcServiceVM(modbus);
        }
    }
}
