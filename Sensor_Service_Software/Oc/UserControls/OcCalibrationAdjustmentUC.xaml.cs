/*
 * Code-behind for a user control that exposes its view model as the Data dependency property, so
 * XAML can bind it. Data defaults to null.
 */
using System.Windows;
using System.Windows.Controls;
using Sensor_Service_Software.Oc.ViewModel;

namespace Sensor_Service_Software.Oc.UserControls
{
    /// <summary>
    /// Interaktionslogik für OcCalibrationAdjustment.xaml
    /// </summary>
    public partial class OcCalibrationAdjustmentUC : UserControl
    {
        public OcCalibrationAdjustmentVM Data
        {
            get { return (OcCalibrationAdjustmentVM)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        /// <summary>
        /// Registered under the name "Data"; this name must match the CLR property for bindings and
        /// GetValue/SetValue to refer to the same value.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(OcCalibrationAdjustmentVM), typeof(OcCalibrationAdjustmentUC),
            new PropertyMetadata(null));

        public OcCalibrationAdjustmentUC()
        {
            InitializeComponent();
        }
    }
}
