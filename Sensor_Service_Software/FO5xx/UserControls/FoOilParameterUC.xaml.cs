/*
 * User control for oil parameters whose Data dependency property holds the view model and is null
 * by default. When loaded while enabled, it runs that view model's GetOilParameterCommand with
 * itself as parameter. Data must therefore be set by then, or the call throws.
 */
using System.Windows;
using System.Windows.Controls;
using Sensor_Service_Software.FO5xx.ViewModel;

namespace Sensor_Service_Software.FO5xx.UserControls
{
	/// <summary>
	/// Interaction logic for FoOilParameterUC.xaml
	/// </summary>
	public partial class FoOilParameterUC : UserControl
	{
		public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(FoOilParameterVM), typeof(FoOilParameterUC), new PropertyMetadata(null));

        public FoOilParameterVM Data
        {
            get { return (FoOilParameterVM)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public FoOilParameterUC()
		{
			InitializeComponent();
		}

        private void FoOilParameters_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsEnabled)
            {
                Data.GetOilParameterCommand.Execute(this);
            }
        }
	}
}
