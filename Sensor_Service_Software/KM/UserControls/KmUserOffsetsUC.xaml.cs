/*
 * Code-behind for the user offsets view. It only exposes the view model as a Data dependency
 * property, registered without metadata, so there is no default value and no change callback.
 */
using System.Windows;
using System.Windows.Controls;

namespace Sensor_Service_Software.KM.UserControls
{
    public partial class KmUserOffsetsUC : UserControl
    {

        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(Sensor_Service_Software.KM.ViewModel.KmUserOffsetsVM), typeof(KmUserOffsetsUC), null);
        public Sensor_Service_Software.KM.ViewModel.KmUserOffsetsVM Data
        {
            get { return (Sensor_Service_Software.KM.ViewModel.KmUserOffsetsVM)this.GetValue(DataProperty); }
            set { this.SetValue(DataProperty, value); }
        }

        public KmUserOffsetsUC()
        {
            InitializeComponent();
        }
    }
}
