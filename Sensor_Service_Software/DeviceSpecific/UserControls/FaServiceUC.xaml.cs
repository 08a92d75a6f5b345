/*
 * Code-behind for the FA service page: it loads its XAML and then sets as data context a
 * FaServiceVM built from the given Modbus link and theme.
 */
using Sensor_Service_Software.DeviceSpecific.ViewModel;
using ModbusLib;
using System.Windows.Controls;
using DevExpress.Xpf.Core;

namespace Sensor_Service_Software.DeviceSpecific.UserControls
{
    /// <summary>
    /// Interaction logic for FaServiceUC.xaml
    /// </summary>
    public partial class FaServiceUC : UserControl
    {
        public FaServiceUC(CsModbus modbus, Theme selectedTheme)
        {
            InitializeComponent();
            this.DataContext = new FaServiceVM(modbus, selectedTheme);
        }
    }
}
