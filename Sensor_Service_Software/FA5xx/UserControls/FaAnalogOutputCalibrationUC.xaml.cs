/*
 * Code-behind for a WPF user control that loads its XAML layout and carries an
 * FaAnalogOutputCalibrationVM in a Data dependency property for its bindings.
 */
using CsControlsLib;
using Sensor_Service_Software.FA5xx.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Sensor_Service_Software.FA5xx.UserControls
{
    /// <summary>
    /// Interaction logic for FaAnalogOutputCalibrationUC.xaml
    /// </summary>
    public partial class FaAnalogOutputCalibrationUC : UserControl
    {
        #region Ctor
        public FaAnalogOutputCalibrationUC()
        {
            InitializeComponent();
        }
        #endregion
        #region DependencyProperty
        /// <summary>
        /// The default is null, so bindings inside the control have no source until a view model is
        /// assigned to Data.
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(FaAnalogOutputCalibrationVM), typeof(FaAnalogOutputCalibrationUC), new PropertyMetadata(null));
 
        public FaAnalogOutputCalibrationVM Data
        {
            get { return (FaAnalogOutputCalibrationVM)GetValue(DataProperty); }
            set
            {
                SetValue(DataProperty, value);
            }
        }
        #endregion


        #region Private method
        #endregion
    }
}
