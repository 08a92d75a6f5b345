/*
 * View model for a sensor's standard offset, together with OffsetVal, the notifying record shared
 * with the one-point calibration view model. FaStandardOffsetVM copies the sensor's Offset fields
 * into a single OffsetVal when constructed and on the get command. The set command builds a new
 * Offset from that record, and the reset command writes a default Offset and then reads back. None
 * of the standard offset commands touch OffsetVal's CalibrationDate.
 */
using GalleVex;
using MvvmFoundation.Wpf;
using System;
using Utilities;

namespace Sensor_Service_Software.FA5xx.ViewModel
{
    public class FaStandardOffsetVM : FaBaseVM
    {
        #region Public Property
        public OffsetVal StdOffset { get => _stdOffset; set => _stdOffset = value; }
        #endregion
        #region Public Method
        #endregion

        #region Commands
        #region SetStandardOffsetCommand
        public RelayCommand SetStandardOffsetCommand => _SetStandardOffsetCommand ?? (_SetStandardOffsetCommand = new RelayCommand(SetStandardOffset, CanSetStandardOffset));
        private bool CanSetStandardOffset()
        {
            return IsSetStandardOffsetAble;
        }
        /// <summary>
        /// Copies every field except CalibrationDate into a new Offset, renaming SensDp to
        /// SensorDp. No read-back follows, so the view keeps showing the values the user entered
        /// rather than values re-read from the sensor.
        /// </summary>
        private void SetStandardOffset()
        {
            try
            {
                var offset = new Offset();
                offset.Cnt = StdOffset.Cnt;
                offset.Temp = StdOffset.Temp;
                offset.RefDp = StdOffset.RefDp;
                offset.SensorDp = StdOffset.SensDp;
                offset.RelHumOffset = StdOffset.RelHumOffset;
                _sensor.setStdOffset(offset);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }
        #endregion
        #region GetStandardOffsetCommand
        public RelayCommand GetStandardOffsetCommand => _GetStandardOffsetCommand ?? (_GetStandardOffsetCommand = new RelayCommand(GetStandardOffset, CanGetStandardOffset));
        private bool CanGetStandardOffset()
        {
            return IsGetStandardOffsetAble;
        }
        /// <summary>
        /// Updates the existing StdOffset in place, field by field. If getStdOffset throws,
        /// StdOffset keeps its previous values.
        /// </summary>
        private void GetStandardOffset()
        {
            try
            {
                var offset = _sensor.getStdOffset();
                StdOffset.Cnt = offset.Cnt;
                StdOffset.Temp = offset.Temp;
                StdOffset.RefDp = offset.RefDp;
                StdOffset.SensDp = offset.SensorDp;
                StdOffset.RelHumOffset = offset.RelHumOffset;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }
        #endregion
        #region ResetStandardOffsetCommand
        public RelayCommand ResetStandardOffsetCommand => _ResetStandardOffsetCommand ?? (_ResetStandardOffsetCommand = new RelayCommand(ResetStandardOffset, CanResetStandardOffset));
        private bool CanResetStandardOffset()
        {
            return IsResetStandardOffsetAble;
        }
        private void ResetStandardOffset()
        {
            try
            {
                    // Writes a default-constructed Offset and then reads back, so after a reset
                    // the view shows what the sensor reports rather than local defaults.
                    var offset = new Offset();
                    _sensor.setStdOffset(offset);
                    GetStandardOffset();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }
        #endregion
        #endregion
        #region Private Method
        #endregion
        #region Public Data Types
        #endregion
        #region Private Field
        #region Private Data Types
        private RelayCommand _SetStandardOffsetCommand;
        private RelayCommand _GetStandardOffsetCommand;
        private RelayCommand _ResetStandardOffsetCommand;

        private OffsetVal _stdOffset = new OffsetVal();
        
        /// <summary>
        /// All three flags start true and are not changed in this class, so the commands stay
        /// enabled from here.
        /// </summary>
        private bool IsSetStandardOffsetAble = true;
        private bool IsGetStandardOffsetAble = true;
        private bool IsResetStandardOffsetAble = true;
        #endregion
       
        #region  Public Constructors
        public FaStandardOffsetVM(NorveMex sensor) : base(sensor)
        {
            GetStandardOffset();
        }
        #endregion

        #endregion
    }
    /// <summary>
    /// object class for offsets
    /// </summary>
    public class OffsetVal : ObservableObject
        {
        #region Public Property

        #region Cnt
        private ushort _cnt;
        /// <summary>
        /// Each setter raises PropertyChanged on every assignment, even when the value is
        /// unchanged, so copying a record field by field sends one notification per field.
        /// </summary>
        public ushort Cnt { get => _cnt; set { _cnt = value; RaisePropertyChanged("Cnt"); } }

        #endregion

        #region SensDp
        private float _sensDp;
        public float SensDp { get => _sensDp; set { _sensDp = value; RaisePropertyChanged("SensDp"); } }

        #endregion

        #region RefDp
        private float _refDp;

        public float RefDp { get => _refDp; set { _refDp = value; RaisePropertyChanged("RefDp"); } }

        #endregion

        #region RelHumOffset
        private float _relHumOffset;
        public float RelHumOffset { get => _relHumOffset; set { _relHumOffset = value; RaisePropertyChanged("RelHumOffset"); } }

        #endregion

        #region Temp
        private float _temp;
        public float Temp { get => _temp; set { _temp = value; RaisePropertyChanged("Temp"); } }

        #endregion

        #region CalibrationDate
        /// <summary>
        /// Among the view models here, only FaOnePointCalibrationVM fills this, from the sensor's
        /// calibration date, and no set command sends it to the sensor.
        /// </summary>
        private DateTime _CalibrationDate;
        public DateTime CalibrationDate { get => _CalibrationDate; set { _CalibrationDate = value; RaisePropertyChanged("CalibrationDate"); } }
        #endregion
        #endregion

    }
}
