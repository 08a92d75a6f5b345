/*
 * Same pattern for oil selection: Data holds a FoOilSelectionVM, null by default. On load, and
 * only if the control is enabled, that view model's GetOilParameterCommand runs with the control
 * as parameter. A null Data at that moment throws.
 */
using System.Windows;
using System.Windows.Controls;
using Sensor_Service_Software.FO5xx.ViewModel;

namespace Sensor_Service_Software.FO5xx.UserControls
{
	/// <summary>
	/// Interaction logic for FoOilSelectionUC.xaml
	/// </summary>
	public partial class FoOilSelectionUC : UserControl
	{
		public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(FoOilSelectionVM), typeof(FoOilSelectionUC), new PropertyMetadata(null));

        public FoOilSelectionVM Data
        {
            get { return (FoOilSelectionVM)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public FoOilSelectionUC()
		{
			InitializeComponent();
		}

        private void FoOilSelection_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsEnabled)
            {
                Data.GetOilParameterCommand.Execute(this);
            }
        }
	}
}
