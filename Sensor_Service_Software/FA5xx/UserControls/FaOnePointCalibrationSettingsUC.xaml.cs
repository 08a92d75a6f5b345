/*
 * Code-behind for a WPF user control that loads its XAML layout and exposes an
 * FaOnePointCalibrationSettingsVM through a Data dependency property for binding.
 */
using CsControlsLib;
using Sensor_Service_Software.FA5xx.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Sensor_Service_Software.FA5xx.UserControls
{
    /// <summary>
    /// Interaction logic for FaOnePointCalibrationSettingsUC.xaml
    /// </summary>
    public partial class FaOnePointCalibrationSettingsUC : UserControl
    {
        #region Ctor
        public FaOnePointCalibrationSettingsUC()
        {
            // Builds the elements declared in the XAML; named elements in the control cannot be
            // used before this returns.
            InitializeComponent();
        }
        #endregion
        #region DependencyProperty
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(FaOnePointCalibrationSettingsVM), typeof(FaOnePointCalibrationSettingsUC), new PropertyMetadata(null));
        
        public FaOnePointCalibrationSettingsVM Data
        {
            get { return (FaOnePointCalibrationSettingsVM)GetValue(DataProperty); }
            set
            {
                SetValue(DataProperty, value);
            }
        }
        #endregion

    }
}
