/*
 * Code-behind for the calibration control: it exposes an OcCalibrationVM through the Data
 * dependency property. It forwards the description combobox's selection change to that view
 * model's command.
 */
using System.Windows;
using System.Windows.Controls;

using Sensor_Service_Software.Oc.ViewModel;

namespace Sensor_Service_Software.Oc.UserControls
{
    /// <summary>
    /// Interaktionslogik für OcCalibration.xaml
    /// </summary>
    public partial class OcCalibrationUC : UserControl
    {
        public OcCalibrationVM Data
        {
            get { return (OcCalibrationVM)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(OcCalibrationVM), typeof(OcCalibrationUC),
            new PropertyMetadata(null));

        public OcCalibrationUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The null-conditional call does nothing while Data is unset. The command takes no
        /// argument; it works from the view model's current CalibrationDescriptionSelectedIndex
        /// instead.
        /// </summary>
        private void CalibrationDescriptionComboboxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Data?.CalibrationDescriptionComboboxSelectionChangedCommand.Execute(null);
        }
    }
}
