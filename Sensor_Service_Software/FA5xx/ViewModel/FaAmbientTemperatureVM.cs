/*
 * Exposes a sensor's ambient temperature offset for binding. The value is read from the device
 * once on construction and again on each get command, and the set command writes the currently
 * bound value back. Device errors in either direction go to ExceptionHandler instead of
 * propagating, so a failed read leaves the previous offset in place.
 */
using MvvmFoundation.Wpf;
using System;
using Utilities;

namespace Sensor_Service_Software.FA5xx.ViewModel
{
    public class FaAmbientTemperatureVM : FaBaseVM
    {
        public FaAmbientTemperatureVM(GalleVex.NorveMex sensor) : base(sensor)
        {
            GetAmbientTemperatureOffset();
        }

        private float _AmbientTemperatureOffset = 0.0F;
        public float AmbientTemperatureOffset
        {
            get { return _AmbientTemperatureOffset; }
            // Notifies the view on every assignment, including the read from the device, so a
            // refresh updates the bound field even when the value didn't change.
            set { _AmbientTemperatureOffset = value; RaisePropertyChanged("AmbientTemperatureOffset"); }
        }

        private RelayCommand _GetAmbientTemperatureOffsetCommand;
        public RelayCommand GetAmbientTemperatureOffsetCommand
        {
            get
            {
                // Created on first access and then cached, so every binding shares one command
                // instance.
                return _GetAmbientTemperatureOffsetCommand
                    ?? (_GetAmbientTemperatureOffsetCommand = new RelayCommand(() => GetAmbientTemperatureOffset(), CanGetAmbientTemperatureOffset));
            }
        }
        /// <summary>
        /// Private and only read by the can-execute check, so the command stays enabled.
        /// </summary>
        private bool IsGetAmbientTemperatureOffsetAble = true;
        private bool CanGetAmbientTemperatureOffset()
        {
            return IsGetAmbientTemperatureOffsetAble;
        }

        private void GetAmbientTemperatureOffset()
        {
            try
            {
                AmbientTemperatureOffset = _sensor.getAmbientTempOffset();
            }
            catch (Exception e)
            {
                ExceptionHandler.Handle(e);
            }
        }

        private RelayCommand _SetAmbientTemperatureOffsetCommand;
        public RelayCommand SetAmbientTemperatureOffsetCommand
        {
            get
            {
                return _SetAmbientTemperatureOffsetCommand
                    ?? (_SetAmbientTemperatureOffsetCommand = new RelayCommand(() => SetAmbientTemperatureOffset(), CanSetAmbientTemperatureOffset));
            }
        }
        private bool IsSetAmbientTemperatureOffsetAble = true;
        private bool CanSetAmbientTemperatureOffset()
        {
            return IsSetAmbientTemperatureOffsetAble;
        }

        private void SetAmbientTemperatureOffset()
        {
            try
            {
                // Sends whatever the UI last wrote into the property; nothing is read back
                // afterwards.
                _sensor.setAmbientTempOffset(_AmbientTemperatureOffset);
            }
            catch (Exception e)
            {
                ExceptionHandler.Handle(e);
            }
        }
    }



}
