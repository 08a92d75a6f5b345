/*
 * Code-behind for the FO service page: it loads its XAML, then binds it to a new FoServiceVM
 * wrapping the Modbus link.
 */
using Sensor_Service_Software.DeviceSpecific.ViewModel;
using ModbusLib;
using System.Windows.Controls;

namespace Sensor_Service_Software.DeviceSpecific.UserControls
{
    /// <summary>
    /// Interaction logic for FoServiceUC.xaml
    /// </summary>
    public partial class FoServiceUC : UserControl
    {
        public FoServiceUC(CsModbus modbus)
        {
            InitializeComponent();
            this.DataContext = new FoServiceVM(modbus);
        }
    }
}
