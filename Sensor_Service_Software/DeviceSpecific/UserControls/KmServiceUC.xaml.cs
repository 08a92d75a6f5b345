/*
 * Code-behind for the KM service page: it loads its XAML, then sets a KmServiceVM as data context,
 * passing on the link, code signature and theme unchanged.
 */
using Sensor_Service_Software.DeviceSpecific.ViewModel;
using ModbusLib;
using System.Windows.Controls;
using DevExpress.Xpf.Core;

namespace Sensor_Service_Software.DeviceSpecific.UserControls
{
    /// <summary>
    /// Interaction logic for KmServiceUC.xaml
    /// </summary>
    public partial class KmServiceUC : UserControl
    {
        public KmServiceUC(CsModbus modbus, uint codeSignature, Theme selectedTheme)
        {
            InitializeComponent();
            this.DataContext = new KmServiceVM(modbus, codeSignature, selectedTheme);
        }
    }
}
