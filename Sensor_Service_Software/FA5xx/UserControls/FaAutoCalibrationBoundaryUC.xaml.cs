/*
 * Code-behind for a WPF user control that loads its XAML layout and offers an
 * FaAutoCalibrationBoundaryVM through a Data dependency property for the view to bind to.
 */
using CsControlsLib;
using Sensor_Service_Software.FA5xx.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Sensor_Service_Software.FA5xx.UserControls
{
    /// <summary>
    /// Interaction logic for FaAutoCalibrationBoundaryUC.xaml
    /// </summary>
    public partial class FaAutoCalibrationBoundaryUC : UserControl
    {
        #region Ctor
        public FaAutoCalibrationBoundaryUC()
        {
            InitializeComponent();
        }
        #endregion
        #region DependencyProperty
        /// <summary>
        /// The default is null, so the control shows no data until Data is set, either directly or
        /// by a binding.
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(FaAutoCalibrationBoundaryVM), typeof(FaAutoCalibrationBoundaryUC), new PropertyMetadata(null));

      
        public FaAutoCalibrationBoundaryVM Data
        {
            get { return (FaAutoCalibrationBoundaryVM)GetValue(DataProperty); }
            set
            {
                SetValue(DataProperty, value);
            }
        }
        #endregion
    }
}
