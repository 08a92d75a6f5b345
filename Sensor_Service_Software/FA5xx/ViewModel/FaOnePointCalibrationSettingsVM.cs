/*
 * View model that reads, writes and resets a sensor's one-point calibration. OnePVal is the input
 * sent to the sensor. OnePCnt, OnePOffset and OnePCalDate are filled from the sensor by
 * GetOnePCalib, which the constructor runs and which the set and reset commands run again after
 * writing, so the view shows what the sensor holds afterwards. Sensor errors go to
 * ExceptionHandler instead of being thrown.
 */
using System;
using Utilities;
using MvvmFoundation.Wpf;
using System.Threading;
using GalleVex;

namespace Sensor_Service_Software.FA5xx.ViewModel
{
    public class FaOnePointCalibrationSettingsVM : FaBaseVM
    {
        #region Public Property
        public float OnePVal { get => _onePVal; set { _onePVal = value; RaisePropertyChanged("OnePVal"); } }
        public int OnePCnt { get => _onePCnt; set { _onePCnt = value; RaisePropertyChanged("OnePCnt"); } }
        public float OnePOffset { get => _onePOffset; set { _onePOffset = value; RaisePropertyChanged("OnePOffset"); } }
        public DateTime OnePCalDate { get => _OnePCalDate; set { _OnePCalDate = value; RaisePropertyChanged("OnePCalDate"); } }
        #endregion
        #region Public Method
        #endregion

        #region Commands
        #region GetOnePCalibCommand
        /// <summary>
        /// Created on first access and then cached, so every binding gets the same command
        /// instance.
        /// </summary>
        public RelayCommand GetOnePCalibCommand => _GetOnePCalibCommand ?? (_GetOnePCalibCommand = new RelayCommand(GetOnePCalib, CanGetOnePCalib));
        private bool CanGetOnePCalib()
        {
            return IsGetOnePCalibAble;
        }
        /// <summary>
        /// Reads the count and humidity offset in one call and the date in a second call. If the
        /// date read throws, the count and offset already hold their new values.
        /// </summary>
        private void GetOnePCalib()
        {
            try
            {
                var calib = _sensor.getOnePointCalib();
                OnePCnt = calib.cnt;
                OnePOffset = calib.relHumOffset;
                OnePCalDate = _sensor.getOnePointCalibDate();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }
        #endregion
        #region SetOnePCalibCommand
        public RelayCommand SetOnePCalibCommand => _SetOnePCalibCommand ?? (_SetOnePCalibCommand = new RelayCommand(SetOnePCalib, CanSetOnePCalib));
        private bool CanSetOnePCalib()
        {
            return IsSetOnePCalibAble;
        }
        private void SetOnePCalib()
        {
            try
            {
                // OnePVal is only sent here and never read back, so it keeps what the user
                // entered.
                _sensor.setOnePointCalib(OnePVal);
                _sensor.setOnePointCalibDate(DateTime.Now);
                // Blocks the calling thread for 5 ms between the writes and the read-back in
                // GetOnePCalib.
                Thread.Sleep(5);
                GetOnePCalib();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }
        #endregion
        #region ResetOnePCalibCommand
        public RelayCommand ResetOnePCalibCommand => _ResetOnePCalibCommand ?? (_ResetOnePCalibCommand = new RelayCommand(ResetOnePCalib, CanResetOnePCalib));
        private bool CanResetOnePCalib()
        {
            return IsResetOnePCalibAble;
        }
        private void ResetOnePCalib()
        {
            try
            {
                // Unlike SetOnePCalib, reset writes no new calibration date; the date shown
                // afterwards is whatever the sensor reports.
                _sensor.resetOnePointCalib();
                Thread.Sleep(5);
                GetOnePCalib();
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
        private float _onePVal;
        private int _onePCnt;
        private float _onePOffset;
        private DateTime _OnePCalDate;
        private RelayCommand _GetOnePCalibCommand;
        private RelayCommand _SetOnePCalibCommand;
        private RelayCommand _ResetOnePCalibCommand;


        /// <summary>
        /// These flags start true and nothing in this class changes them, so the three commands
        /// stay enabled from here.
        /// </summary>
        private bool IsGetOnePCalibAble = true;
        private bool IsSetOnePCalibAble = true;
        private bool IsResetOnePCalibAble = true;
        #endregion
        #region  Public Constructors
        public FaOnePointCalibrationSettingsVM(NorveMex sensor) : base(sensor)
        {
            GetOnePCalib();
        }
        #endregion

        #endregion
    }
}
