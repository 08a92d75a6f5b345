/*
 * Code-behind for a humidity calibration view. Its grid computes a custom summary: the mean of the
 * AvgRelHum column, counting only values from 0 to 100. Values are gathered across the grid's
 * Start, Calculate and Finalize summary phases into a list held statically on
 * FaHumidityCalibrationVM, and the view model itself is exposed through a Data dependency
 * property.
 */
using CsControlsLib;
using DevExpress.Xpf.Grid;
using Sensor_Service_Software.FA5xx.ViewModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Utilities;

namespace Sensor_Service_Software.FA5xx.UserControls
{
    /// <summary>
    /// Interaction logic for FaHumidityCalibrationUC.xaml
    /// </summary>
    public partial class FaHumidityCalibrationUC : UserControl
    {
        #region Ctor
        public FaHumidityCalibrationUC()
        {
            InitializeComponent();
        }
        #endregion
        #region DependencyProperty
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(FaHumidityCalibrationVM), typeof(FaHumidityCalibrationUC), new PropertyMetadata(null));
       
        public FaHumidityCalibrationVM Data
        {
            get { return (FaHumidityCalibrationVM)GetValue(DataProperty); }
            set
            {
                SetValue(DataProperty, value);
            }
        }
        #endregion
        #region Private method
        /// <summary>
        /// Summaries for other fields return early without setting Handled. For AvgRelHum, the
        /// values 40, 60 and 150 give a total of 50, because 150 falls outside 0 to 100 and is
        /// skipped.
        /// </summary>
        private void GridControl_CustomSummary(object sender, DevExpress.Data.CustomSummaryEventArgs e)
        {
            if (((GridSummaryItem)(e.Item)).FieldName != "AvgRelHum")
            {
                return;
            }
            else
            {
                e.Handled = true;
                if (e.SummaryProcess == DevExpress.Data.CustomSummaryProcess.Start)
                {
                    // The list is static, so it is emptied at the start of each summary pass;
                    // otherwise rows from an earlier pass would enter the average.
                    FaHumidityCalibrationVM.avgHumidityList.Clear();
                }
                if (e.SummaryProcess == DevExpress.Data.CustomSummaryProcess.Calculate)
                {
                    try
                    {
                        // Null values and readings outside 0 to 100 are left out of the average. A
                        // value that cannot be converted to a number is caught below and is also
                        // left out.
                        if( e.FieldValue == null || Convert.ToSingle(e.FieldValue) > 100.0f || Convert.ToSingle(e.FieldValue) < 0)
                        {
                            return;
                        }
                        FaHumidityCalibrationVM.avgHumidityList.Add(Convert.ToSingle(e.FieldValue));
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.Handle(ex);
                    }
                }
                if (e.SummaryProcess == DevExpress.Data.CustomSummaryProcess.Finalize)
                {
                    // With no usable rows the summary shows NaN instead of failing on the average
                    // of an empty list.
                    e.TotalValue = FaHumidityCalibrationVM.avgHumidityList.Count > 0 ? FaHumidityCalibrationVM.avgHumidityList.Average() : Double.NaN;
                }
            }
        }
        #endregion
        
    }
}
