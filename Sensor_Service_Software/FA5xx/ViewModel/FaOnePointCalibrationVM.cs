/*
 * View model that mirrors a sensor's one-point calibration record in an OffsetVal and lets the
 * view read, write or reset it. The OffsetVal is created once and its fields are overwritten in
 * place, so bindings to its members receive change notifications even though OnePointCalib itself
 * raises none. Each write is followed by a read-back, and the constructor performs the first read.
 */
using System;
using Utilities;
using MvvmFoundation.Wpf;
using System.Threading;
using GalleVex;

namespace Sensor_Service_Software.FA5xx.ViewModel
{
    public class FaOnePointCalibrationVM : FaBaseVM
    {
        #region Public Property
        /// <summary>
        /// The setter raises no change notification, so replacing the whole object would not
        /// refresh bindings; the commands update its fields instead.
        /// </summary>
        public OffsetVal OnePointCalib { get => _onePointCalib; set => _onePointCalib = value; }
        #endregion
        #region Public Method
        #endregion

        #region Commands
        #region GetOnePointCalibrationCommand
        public RelayCommand GetOnePointCalibrationCommand => _GetOnePointCalibrationCommand ?? (_GetOnePointCalibrationCommand = new RelayCommand(GetOnePointCalibration, CanGetOnePointCalibration));
        private bool CanGetOnePointCalibration()
        {
            return IsGetOnePointCalibrationAble;
        }
        /// <summary>
        /// Maps the sensor's SensorDp onto SensDp. The date comes from a separate call and
        /// overwrites any date the user typed.
        /// </summary>
        private void GetOnePointCalibration()
        {
            try
            {
                var calib = _sensor.getOnePointCalibration();
                OnePointCalib.Cnt =  calib.Cnt;
                OnePointCalib.Temp = calib.Temp;
                OnePointCalib.RefDp = calib.RefDp;
                OnePointCalib.SensDp = calib.SensorDp;
                OnePointCalib.RelHumOffset = calib.RelHumOffset;
                OnePointCalib.CalibrationDate = _sensor.getOnePointCalibDate();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }
        #endregion
        #region SetOnePointCalibrationCommand
        public RelayCommand SetOnePointCalibrationCommand => _SetOnePointCalibrationCommand ?? (_SetOnePointCalibrationCommand = new RelayCommand(SetOnePointCalibration, CanSetOnePointCalibration));
        private bool CanSetOnePointCalibration()
        {
            return IsSetOnePointCalibrationAble;
        }
        private void SetOnePointCalibration()
        {
            try
            {
                // CalibrationDate is not copied into the record; the date is written separately
                // below.
                var calib = new Offset();
                calib.Cnt = OnePointCalib.Cnt;
                calib.Temp = OnePointCalib.Temp;
                calib.RefDp = OnePointCalib.RefDp;
                calib.SensorDp = OnePointCalib.SensDp;
                calib.RelHumOffset = OnePointCalib.RelHumOffset;
                _sensor.setOnePointCalibration(calib);
                // The stored date is the moment of writing, not OnePointCalib.CalibrationDate.
                _sensor.setOnePointCalibDate(DateTime.Now);
                Thread.Sleep(5);
                GetOnePointCalibration();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }
        #endregion
        #region ResetOnePointCalibrationCommand
        public RelayCommand ResetOnePointCalibrationCommand => _ResetOnePointCalibrationCommand ?? (_ResetOnePointCalibrationCommand = new RelayCommand(ResetOnePointCalibration, CanResetOnePointCalibration));
        private bool CanResetOnePointCalibration()
        {
            return IsResetOnePointCalibrationAble;
        }
        private void ResetOnePointCalibration()
        {
            try
            {
                // Writes a freshly constructed Offset with its default field values. Unlike the
                // set command, reset writes no calibration date.
                var calib = new Offset();
                _sensor.setOnePointCalibration(calib);
                Thread.Sleep(5);
                GetOnePointCalibration();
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

        private RelayCommand _GetOnePointCalibrationCommand;
        private RelayCommand _SetOnePointCalibrationCommand;
        private RelayCommand _ResetOnePointCalibrationCommand;

        /// <summary>
        /// Created once with the view model and never replaced by the code here.
        /// </summary>
        private OffsetVal _onePointCalib = new OffsetVal();
        
        private bool IsGetOnePointCalibrationAble = true;
        private bool IsSetOnePointCalibrationAble = true;
        private bool IsResetOnePointCalibrationAble = true;
        #endregion
        #region  Public Constructors
        public FaOnePointCalibrationVM(NorveMex sensor) : base(sensor)
        {
            GetOnePointCalibration();
        }
        #endregion

        #endregion
    }
}
