/*
 * View model for a sensor's system pressure configuration and, where one is fitted, its internal
 * pressure sensor. GetSystemPressure, run by the constructor, uses the sensor's option bitmask to
 * decide whether an internal pressure sensor exists. It then loads the system pressure settings
 * and, only in that case, the internal sensor's type and offset. SetSystemPressure writes the same
 * groups back from the current backing fields, sending internal sensor settings only when the flag
 * is set. Errors go to ExceptionHandler.
 */
using GalleVex;
using MvvmFoundation.Wpf;
using Sensor_Service_Software.FA5xx.UserControls;
using Sensor_Service_Software.Sensor;
using System;
using System.Windows;
using Utilities;

namespace Sensor_Service_Software.FA5xx.ViewModel
{
    public class FaSystemPressureVM : FaBaseVM
    {
        #region Public Property
        #region InternalPressureSensor
        private bool _internalPressureSensor = false;
        /// <summary>
        /// Is system pressure sensor installed yes/no
        /// </summary>
        public bool InternalPressureSensor
        {
            // Filled from the option bitmask by GetSystemPressure. SetSystemPressure checks it to
            // decide whether internal pressure settings are written, so changing it from the view
            // changes what gets sent.
            get => _internalPressureSensor; set
            {
                _internalPressureSensor = value;
                RaisePropertyChanged("InternalPressureSensor");
            }
        }
        #endregion
        #region ExtPresEnabled
        private bool _extPresEnabled = false;
        /// <summary>
        /// Is extended system pressure used (range > 1000 hPa)
        /// </summary>
        public bool ExtPresEnabled
        {
            // Loaded from and written back to the sensor's system pressure settings as
            // SysPresExtEnable.
            get => _extPresEnabled; set
            {
                _extPresEnabled = value;
                RaisePropertyChanged("ExtPresEnabled");
            }
        }
        #endregion
        #region SysPres
        private float _SysPres = 0f;

		public float SysPres { get => _SysPres; 
            set { 
                _SysPres = value; 
                RaisePropertyChanged("SysPres"); 
            } 
        }
        #endregion
        #region RefPres
        private float _refPres = 0f;
        /// <summary>
        /// Reference system pressure, normally 1013 
        /// </summary>
        public float RefPres 
        { 
            get => _refPres; set
            { 
                {
                _refPres = value; 
                RaisePropertyChanged("RefPres"); 
                } 
            }
        }
        #endregion
        #region PressureOffset
        private float _pressureOffset = 0f;
        /// <summary>
        /// offset pressure for internal pressure sensor.
        /// Use this to correct deviations from outside measurements
        /// </summary>
        public float PressureOffset
        { 
            get => _pressureOffset; set {
                {
                    _pressureOffset = value; 
                    RaisePropertyChanged("PressureOffset"); 
                }
            }
        }
        #endregion
        #region Confidential
        private bool _confidential;
        /// <summary>
        /// State of installed pressure sensor (confidential or non confidenital)
        /// </summary>
        public bool Confidential { get => _confidential; set { _confidential = value; RaisePropertyChanged("Confidential"); } }
        #endregion
        #region PressureType
        /// <summary>
        /// Starts as the enum's zero value and stays so unless the sensor reports an internal
        /// pressure sensor.
        /// </summary>
        private ePressureType _pressureType = default(ePressureType);
        /// <summary>
        /// Type of installed pressure sensor
        /// </summary>
        public ePressureType PressureType { get => _pressureType; set { _pressureType = value; RaisePropertyChanged("PressureType"); } }
        #endregion

        #endregion
        #region Public Method
        #endregion

        #region Commands
        #region GetSystemPressureCommand
        public RelayCommand GetSystemPressureCommand => _GetSystemPressureCommand ?? (_GetSystemPressureCommand = new RelayCommand(GetSystemPressure, CanGetSystemPressure));
        private bool CanGetSystemPressure()
        {
            return IsGetSystemPressureAble;
        }
        private void GetSystemPressure()
        {
            try
            {
                // Reads the option word through the sensor's Modbus interface.
                var options = _sensor.Modbus.getOption();
                // The Pressure bit of the option word decides whether an internal pressure sensor is
                // treated as installed.
                if ((options & (uint)eOption.Pressure) == (uint)eOption.Pressure)
                {
                    InternalPressureSensor = true;
                }
                else
                {
                    InternalPressureSensor = false;
                }
                var settings = _sensor.getSysPresSet();
                ExtPresEnabled = settings.SysPresExtEnable;
                SysPres = settings.SysPres;
                RefPres = settings.RefPres;
                // Without an internal sensor, PressureOffset and PressureType are not refreshed
                // and keep whatever they held before.
                if (_internalPressureSensor)
                {
                    var ip = _sensor.getInternalPressureSettings();
                    PressureOffset = ip.Offset;
                    PressureType = ip.Type;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }
        #endregion
        #region SetSystemPressureCommand
        public RelayCommand SetSystemPressureCommand => _SetSystemPressureCommand ?? (_SetSystemPressureCommand = new RelayCommand(SetSystemPressure, CanSetSystemPressure));
        private bool CanSetSystemPressure()
        {
            return IsSetSystemPressureAble;
        }
        /// <summary>
        /// Uses the backing fields directly, which hold the same values as the properties. No
        /// read-back follows the write.
        /// </summary>
        private void SetSystemPressure()
        {
            try
            {
                // Builds the system pressure settings from the three values last loaded by the get
                // command or edited by the user.
                var pres = new SystemPressure();
                pres.SysPresExtEnable = _extPresEnabled;
                pres.SysPres = _SysPres;
                pres.RefPres = _refPres;
                _sensor.setSysPresSet(pres);
                // Relies on the flag from the last GetSystemPressure or from the view; while it is
                // false, type and offset are never sent.
                if (_internalPressureSensor)
                {
                    var ip = new InternalPressure();
                    ip.Type = _pressureType;
                    ip.Offset = _pressureOffset;
                    _sensor.setInternalPressureSettings(ip);
                }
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
        private RelayCommand _GetSystemPressureCommand;
        private RelayCommand _SetSystemPressureCommand;
        
        /// <summary>
        /// Both flags start true and are not changed in this class, so the commands stay enabled
        /// from here.
        /// </summary>
        private bool IsGetSystemPressureAble = true;
        private bool IsSetSystemPressureAble = true;
        
        #endregion
        
        #region  Public Constructors
        /// <summary>
        /// Reads everything once at construction, so a new view model already reflects the sensor
        /// unless that read failed and was passed to ExceptionHandler.
        /// </summary>
        public FaSystemPressureVM(NorveMex sensor) : base(sensor)
        {
            GetSystemPressure();
        }
        #endregion

        #endregion
    }
}
