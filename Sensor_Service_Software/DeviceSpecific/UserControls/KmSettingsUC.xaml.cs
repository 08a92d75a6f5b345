/*
 * Code-behind for the KM settings page: after loading its XAML it sets a KmSettingsVM over the
 * link and code signature as data context.
 */
using Sensor_Service_Software.DeviceSpecific.ViewModel;
using ModbusLib;
using System.Windows.Controls;

namespace Sensor_Service_Software.DeviceSpecific.UserControls
{
    /// <summary>
    /// Interaction logic for KmSettingsUC.xaml
    /// </summary>
    public partial class KmSettingsUC : UserControl
    {
        public KmSettingsUC(CsModbus modbus, uint codeSignature)
        {
            InitializeComponent();
            this.DataContext = new KmSettingsVM(modbus, codeSignature);
        }
    }
}
