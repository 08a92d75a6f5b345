/*
 * Reusable FA standard offset panel; its view model arrives through the Data dependency property,
 * which a parent sets or binds, for example to FaServiceVM.FaStandardOffsetData.
 */
using Sensor_Service_Software.FA5xx.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Sensor_Service_Software.FA5xx.UserControls
{
    /// <summary>
    /// Interaction logic for FaStandardOffsetUC.xaml
    /// </summary>
    public partial class FaStandardOffsetUC : UserControl
    {
        /// <summary>
        /// No metadata is given, so the default is null and changes trigger no callback.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data",
                typeof(FaStandardOffsetVM),
                typeof(FaStandardOffsetUC));

        public FaStandardOffsetUC()
        {
            InitializeComponent();
        }

        public FaStandardOffsetVM Data
        {
            get => (FaStandardOffsetVM)GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }
    }
}
