/*
 * Code-behind for a WPF user control that builds its XAML layout and exposes a Data dependency
 * property holding an FaAmbientTemperatureVM for the view to bind against.
 */
using CsControlsLib;
using Sensor_Service_Software.FA5xx.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Sensor_Service_Software.FA5xx.UserControls
{
    /// <summary>
    /// Interaction logic for FaAmbientTemperatureUC.xaml
    /// </summary>
    public partial class FaAmbientTemperatureUC : UserControl
    {
        #region Ctor
        public FaAmbientTemperatureUC()
        {
            InitializeComponent();
        }
        #endregion
        #region DependencyProperty
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(FaAmbientTemperatureVM), typeof(FaAmbientTemperatureUC), new PropertyMetadata(null));

        public FaAmbientTemperatureVM Data
        {
            get { return (FaAmbientTemperatureVM)GetValue(DataProperty); }
            set
            {
                // WPF bindings and styles call SetValue directly and skip this setter, so logic
                // added here would not run for them.
                SetValue(DataProperty, value);
            }
        }
        #endregion
    }
}
