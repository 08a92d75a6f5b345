using Sensor_Service_Software.FA5xx.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Sensor_Service_Software.FA5xx.UserControls
{
    /// <summary>
    /// Interaction logic for FaSystemPressureUC.xaml
    /// </summary>
    public partial class FaSystemPressureUC : UserControl
    {
        public FaSystemPressureUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The static DataProperty below is only read inside these accessors, so declaring it after
        /// them is harmless. Data is null until assigned.
        /// </summary>
        public FaSystemPressureVM Data
        {
            get => (FaSystemPressureVM)GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        // Using a DependencyProperty as the backing store for Data.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data",
                typeof(FaSystemPressureVM), typeof(FaSystemPressureUC));
    }
}
