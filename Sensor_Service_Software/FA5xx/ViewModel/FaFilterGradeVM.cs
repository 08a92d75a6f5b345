/*
 * Shows and edits the sensor's filter grades as text: an input grade, a second-stage grade and two
 * rows of second-stage settings, each row holding a grade, a boundary and a hysteresis.
 * GetFilterGrade, run by the constructor and by its command, switches the Modbus link to factory
 * mode, reads one FilterGrade object and turns every number into a string. SetFilterGrade parses
 * the strings back into a new FilterGrade and sends it in one call. Read and parse failures both
 * go to ExceptionHandler.Handle.
 */
using System;
using System.Collections.ObjectModel;
using GalleVex;
using MvvmFoundation.Wpf;
using Utilities;

namespace Sensor_Service_Software.FA5xx.ViewModel
{
    /// <summary>
    /// One bindable row of second-stage settings. All three values start empty and stay strings
    /// until SetFilterGrade parses them.
    /// </summary>
    public class SecondStageFilter : ObservableObject
    {
        private string _FilterGrade = string.Empty;
        private string _Boundary = string.Empty;
        private string _Hysteresis = string.Empty;

        public string FilterGrade
        {
            get { return _FilterGrade; }
            set { _FilterGrade = value; RaisePropertyChanged("FilterGrade"); }
        }
        public string Boundary
        {
            get { return _Boundary; }
            set { _Boundary = value; RaisePropertyChanged("Boundary"); }
        }
        public string Hysteresis
        {
            get { return _Hysteresis; }
            set { _Hysteresis = value; RaisePropertyChanged("Hysteresis"); }
        }
    }
    public class FaFilterGradeVM : FaBaseVM
    {
        #region VARIABLES
        private string _inputFilterGrade = string.Empty;
        private string _Filter2StageGrade = string.Empty;
        /// <summary>
        /// Fixed at two rows. The read and write loops index into it by position, so the sensor's
        /// Filter2Stage array and this list must match element for element.
        /// </summary>
        public ObservableCollection<SecondStageFilter> Filter2StageArr { get; set; } = new ObservableCollection<SecondStageFilter>() { new SecondStageFilter(), new SecondStageFilter() };
        #endregion VARIABLES

        #region RELAY COMMANDS
         RelayCommand _GetFilterGradeCommand;
        private bool IsGetFilterGradeAble = true;
        RelayCommand _SetFilterGradeCommand;
        private bool IsSetFilterGradeAble = true;
        #endregion

        #region CONSTRUCTOR
        public FaFilterGradeVM(NorveMex sensor) : base(sensor)
        {
            // Factory mode is therefore switched on as soon as this view model is built, not only
            // when the Get command runs.
            GetFilterGrade();
        }
        #endregion CONSTRUCTOR

        #region VARIABLE GETTER/SETTER

        public string InputFilterGrade
        {
            get { return _inputFilterGrade; }
            set { _inputFilterGrade = value; RaisePropertyChanged("InputFilterGrade"); }
        }
        public string Filter2StageGrade
        {
            get { return _Filter2StageGrade; }
            set { _Filter2StageGrade = value; RaisePropertyChanged("Filter2StageGrade"); }
        }

        #endregion

        #region COMMAND FUNCTIONALITY
        /// <summary>
        ///  Gets FilterGrade
        /// </summary>
        #region "Get Input FilterGrade Command"
        public RelayCommand GetFilterGradeCommand
        {
            get { return _GetFilterGradeCommand ?? (_GetFilterGradeCommand = new RelayCommand(GetFilterGrade, CanGetFilterGrade)); }
        }
        private bool CanGetFilterGrade()
        {
            return IsGetFilterGradeAble;
        }
        private void GetFilterGrade()
        {
            try
            {
                _sensor.Modbus.setFactoryMode();
                FilterGrade filterGrade = _sensor.GetInputFilterGrade();
                InputFilterGrade = filterGrade.InputFilterGrade.ToString();
                Filter2StageGrade = filterGrade.Filter2StageGrade.ToString();
                // A sensor array longer than the two rows makes the indexer throw once it runs
                // past them. The catch then handles it with the earlier rows already filled. A
                // shorter array leaves the remaining rows unchanged.
                for (int i = 0; i < filterGrade.Filter2Stage.Length; i++)
                {
                    Filter2StageArr[i].FilterGrade = filterGrade.Filter2Stage[i].FilterGrade.ToString();
                    Filter2StageArr[i].Boundary = filterGrade.Filter2Stage[i].Boundary.ToString();
                    Filter2StageArr[i].Hysteresis = filterGrade.Filter2Stage[i].Hysteresis.ToString();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }
        #endregion
        /// <summary>
        ///  Set FilterGrade 
        /// </summary>
        #region "Set Input FilterGrade Command" 
        public RelayCommand SetFilterGradeCommand
        {
            get { return _SetFilterGradeCommand ?? (_SetFilterGradeCommand = new RelayCommand(SetFilterGrade, CanSetFilterGrade)); }
        }
        private bool CanSetFilterGrade()
        {
            return IsSetFilterGradeAble;
        }
        private void SetFilterGrade()
        {
            // Convert.ToUInt16 throws on empty or non-numeric text and on values above 65535, and
            // Convert.ToSingle parses with the current culture's decimal separator. Any such throw
            // happens before SetInputFilterGrade, so nothing is sent. After a failed read the
            // fields are still empty, so a set sends nothing.
            try
            {
                FilterGrade filterGrade = new FilterGrade();
                filterGrade.InputFilterGrade = Convert.ToUInt16(InputFilterGrade);
                filterGrade.Filter2StageGrade = Convert.ToUInt16(Filter2StageGrade);
                // Writes into the Filter2Stage array that the new FilterGrade already holds. That
                // array needs at least as many elements as the two rows.
                for (int i = 0; i < Filter2StageArr.Count; i++)
                {
                    filterGrade.Filter2Stage[i].FilterGrade = Convert.ToUInt16(Filter2StageArr[i].FilterGrade);
                    filterGrade.Filter2Stage[i].Boundary = Convert.ToSingle(Filter2StageArr[i].Boundary);
                    filterGrade.Filter2Stage[i].Hysteresis = Convert.ToSingle(Filter2StageArr[i].Hysteresis);
                }

                _sensor.SetInputFilterGrade(filterGrade);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }
        #endregion

        #endregion
    }
}
