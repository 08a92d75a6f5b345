/*
 * Code-behind for the general settings control. It exposes a Data dependency property that holds
 * the GeneralSettingsVM the control's markup binds to.
 */
using System.Windows;
using System.Windows.Controls;
using SensorData;
using Sensor_Service_Software.ViewModel;
using Sensor_Service_Software.UserControls.ViewModel;

namespace Sensor_Service_Software.UserControls
{
    /// <summary>
    /// Interaktionslogik für GeneralSettingsUC.xaml
    /// </summary>
    public partial class GeneralSettingsUC : UserControl
    {



        public GeneralSettingsVM Data
        {
            get { return (GeneralSettingsVM)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }
        /// <summary>
        /// Registered under nameof(Data) so the dependency property name matches the CLR wrapper;
        /// it defaults to null until a view model is assigned.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register(nameof(Data), typeof(GeneralSettingsVM), typeof(GeneralSettingsUC), new PropertyMetadata(null));




        public GeneralSettingsUC()
        {
            InitializeComponent();

        }
    }
}
