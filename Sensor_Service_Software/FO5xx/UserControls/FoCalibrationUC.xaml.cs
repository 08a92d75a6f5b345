/*
 * Code-behind for the calibration grid. It exposes the view model as a Data dependency property
 * and computes a custom grid summary that shows how many calibration rows can still be added.
 */
using DevExpress.Xpf.Grid;
using Sensor_Service_Software.OI5xx.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Sensor_Service_Software.FO5xx.UserControls
{
    public partial class FoCalibrationUC : UserControl
    {

        /// <summary>
        /// Registered without metadata, so the property has no default value and no change
        /// callback.
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(Sensor_Service_Software.OI5xx.ViewModel.FoCalibrationVM), typeof(FoCalibrationUC), null);
        public Sensor_Service_Software.OI5xx.ViewModel.FoCalibrationVM Data
        {
            get { return (Sensor_Service_Software.OI5xx.ViewModel.FoCalibrationVM)this.GetValue(DataProperty); }
            set { this.SetValue(DataProperty, value); }
        }

        public FoCalibrationUC()
        {
            InitializeComponent();
        }

        private void GridControl_CustomSummary(object sender, DevExpress.Data.CustomSummaryEventArgs e)
        {
            // Only the Calculate pass of a summary whose tag contains AddRowButton is handled;
            // other passes and summaries are left untouched.
            if ((e.SummaryProcess != DevExpress.Data.CustomSummaryProcess.Calculate) || !e.Item.Tag.ToString().Contains("AddRowButton"))
                return;

            GridControl MyGridControl = sender as GridControl;
            // The view model is taken from the grid's DataContext, not from the Data property.
            FoCalibrationVM CalibrateVM = MyGridControl.DataContext as FoCalibrationVM;
            if (CalibrateVM != null && e.FieldName.Equals("Calibration"))
            {
                // Gives the number of rows still free, e.g. a maximum of 10 with 7 rows gives 3.
                e.CustomValue = CalibrateVM.CalibrationCntMax - CalibrateVM.CalibrationCnt;
            }
        }
    }
}
