/*
 * Reusable FA one-point calibration panel whose view model is supplied through the Data dependency
 * property, so a parent can set it or bind it, for example to
 * FaServiceVM.FaOnePointCalibrationData.
 */
using Sensor_Service_Software.FA5xx.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Sensor_Service_Software.FA5xx.UserControls
{
    /// <summary>
    /// Interaction logic for FaOnePointCalibrationUC.xaml
    /// </summary>
    public partial class FaOnePointCalibrationUC : UserControl
    {
        /// <summary>
        /// Registered without metadata, so Data defaults to null and no callback runs when it
        /// changes.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data",
                typeof(FaOnePointCalibrationVM),
                typeof(FaOnePointCalibrationUC));

        public FaOnePointCalibrationUC()
        {
            InitializeComponent();
        }

        public FaOnePointCalibrationVM Data
        {
            get => (FaOnePointCalibrationVM)GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }
    }
}
