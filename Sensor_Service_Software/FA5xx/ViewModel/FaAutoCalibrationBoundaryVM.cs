/*
 * Mirrors a sensor's boundary and auto-calibration settings so they can be edited and written
 * back. Reading happens in GetBoundary, which the constructor runs once and the Get and Reset
 * commands run again. It pulls the boundary block, the active offset with its temperature, the
 * extended block holding the delay, and then fills the two nested view models for temperature
 * compensation and stability. SetBoundary sends the editable values back in the same groups, one
 * write per group, while SetBoundaryAutoCalibration writes only the active offset pair. All sensor
 * access goes through the _sensor kept by FaBaseVM, and every command passes its exceptions to
 * ExceptionHandler.Handle.
 */
using System;
using MvvmFoundation.Wpf;
using GalleVex;
using Utilities;
using OcModbusLib;

namespace Sensor_Service_Software.FA5xx.ViewModel
{
    public class FaAutoCalibrationBoundaryVM : FaBaseVM
    {
        #region VARIABLES
        private bool _boundaryEnable = false;
        private bool _autoCalEnable = false;
        private bool _autoCalReloadEnable = false;
        private float _upperBoundary;
        private float _lowerBoundary;
        private float _autoCalOffset;
        private float _autoCalResetVal;
        private UInt32 _AutoCalDelay;
        private float _boundaryRandomOffset;
        private float _boundaryRandomDeviation;
        private float _autoCalBndLow;

        /// <summary>
        /// The active auto-calibration offset and the temperature paired with it are filled from
        /// getActAutoCalOffset. They are written only through SetBoundaryAutoCalibration or reset,
        /// never by SetBoundary.
        /// </summary>
        private float _autoCalOffsetAct;
        private float _AutoCalOffsetTempAct;

        /// <summary>
        /// The nested view models are created here with their own defaults. Reads then update these
        /// same instances in place through setData, so controls bound to them keep the same object.
        /// </summary>
        private AutoCalTEmpCompVM _AutoCalTempCompDat = new AutoCalTEmpCompVM();
        private AutoCalStabilityVM _AutoCalStabilityDat = new AutoCalStabilityVM();
        #endregion VARIABLES

        #region RELAY COMMANDS
         /// <summary>
         /// Each command is built by its property on first access and cached. Its Is...Able flag
         /// feeds CanExecute, and nothing in this class sets any of the four flags to false, so all
         /// four commands stay enabled.
         /// </summary>
         RelayCommand _ResetBoundaryAutoCalibrationCommand;
         private bool IsResetBoundaryAutoCalibrationAble = true;
        RelayCommand _SetBoundaryAutoCalibrationCommand;
        private bool IsSetBoundaryAutoCalibrationAble = true;
        RelayCommand _SetBoundaryCommand;
        private bool IsSetBoundaryAble = true;
        RelayCommand _GetBoundaryCommand;
        private bool IsGetBoundaryAble = true;
        #endregion

        #region CONSTRUCTOR
        /// <summary>
        /// The constructor reads from the sensor at once. If that read fails, the error goes to
        /// ExceptionHandler.Handle and the properties keep their field defaults, or only the part
        /// read before the failure.
        /// </summary>
        public FaAutoCalibrationBoundaryVM(NorveMex sensor) : base(sensor)
        {
            GetBoundary();
        }
        #endregion CONSTRUCTOR

        #region VARIABLE GETTER/SETTER

        /// <summary>
        /// Each setter raises PropertyChanged under its own property name, so values assigned in
        /// GetBoundary reach bound controls without further calls.
        /// </summary>
        public bool BoundaryEnable
        {
            get { return _boundaryEnable; }
            set { _boundaryEnable = value; RaisePropertyChanged("BoundaryEnable"); }
        }
        public bool AutoCalEnable
        {
            get { return _autoCalEnable; }
            set { _autoCalEnable = value; RaisePropertyChanged("AutoCalEnable"); }
        }
        public bool AutoCalReloadEnable
        {
            get { return _autoCalReloadEnable; }
            set { _autoCalReloadEnable = value; RaisePropertyChanged("AutoCalReloadEnable"); }
        }


        public float UpperBoundary
        {
            get { return _upperBoundary; }
            set { _upperBoundary = value; RaisePropertyChanged("UpperBoundary"); }
        }
        public float LowerBoundary
        {
            get { return _lowerBoundary; }
            set { _lowerBoundary = value; RaisePropertyChanged("LowerBoundary"); }
        }
        public float AutoCalOffset
        {
            get { return _autoCalOffset; }
            set { _autoCalOffset = value; RaisePropertyChanged("AutoCalOffset"); }
        }
        public float AutoCalResetVal
        {
            get { return _autoCalResetVal; }
            set { _autoCalResetVal = value; RaisePropertyChanged("AutoCalResetVal"); }
        }
        /// <summary>
        /// AutoCalDelay is a UInt32, unlike the float values around it, and it travels in the
        /// extended block, not the boundary block.
        /// </summary>
        public UInt32 AutoCalDelay
        {
            get { return _AutoCalDelay; }
            set { _AutoCalDelay = value; RaisePropertyChanged("AutoCalDelay"); }
        }
        public float BoundaryRandomOffset
        {
            get { return _boundaryRandomOffset; }
            set { _boundaryRandomOffset = value; RaisePropertyChanged("BoundaryRandomOffset"); }
        }
        public float BoundaryRandomDeviation
        {
            get { return _boundaryRandomDeviation; }
            set { _boundaryRandomDeviation = value; RaisePropertyChanged("BoundaryRandomDeviation"); }
        }
        public float AutoCalBndLow
        {
            get { return _autoCalBndLow; }
            set { _autoCalBndLow = value; RaisePropertyChanged("AutoCalBndLow"); }
        }


        public float AutoCalOffsetAct
        {
            get { return _autoCalOffsetAct; }
            set { _autoCalOffsetAct = value; RaisePropertyChanged("AutoCalOffsetAct"); }
        }
        public float AutoCalOffsetTempAct
        {
            get { return _AutoCalOffsetTempAct; }
            set { _AutoCalOffsetTempAct = value; RaisePropertyChanged("AutoCalOffsetTempAct"); }
        }

        /// <summary>
        /// This setter raises no change notification, so a replaced instance reaches bindings only
        /// when they re-read the property. The code here never replaces it and only calls setData
        /// on it.
        /// </summary>
        public AutoCalTEmpCompVM AutoCalTempCompDat
        {
            get { return _AutoCalTempCompDat; }
            set { _AutoCalTempCompDat = value; }
        }
        public AutoCalStabilityVM AutoCalStabilityDat
        {
            get { return _AutoCalStabilityDat; }
            set { _AutoCalStabilityDat = value; }
        }
        /// <summary>
        /// Copies the five temperature-compensation values field by field into a new transfer
        /// object and sends it. This is the third write in SetBoundary.
        /// </summary>
        private void setAutoCalTempComp()
        {
            AutoCalibrationTemperatureCompensation autoCal = new AutoCalibrationTemperatureCompensation();
            autoCal.Enable = _AutoCalTempCompDat.Enable;
            autoCal.TempLow = _AutoCalTempCompDat.TempLow;
            autoCal.FactorLow = _AutoCalTempCompDat.FactorLow;
            autoCal.TempHigh = _AutoCalTempCompDat.TempHigh;
            autoCal.FactorHigh = _AutoCalTempCompDat.FactorHigh;
            _sensor.setAutoCalTempComp(autoCal);
        }
        /// <summary>
        /// Refreshes the temperature-compensation view model from the sensor. Every value is
        /// assigned through the view model's setters, so each field raises its own change
        /// notification.
        /// </summary>
        private void getAutoCalTempComp()
        {
            AutoCalTempCompDat.setData(_sensor.getAutoCalTempComp());
            var act = (_sensor.getAutoCalTempComp());
            AutoCalTempCompDat.Enable   = act.Enable;
            AutoCalTempCompDat.TempLow  = act.TempLow;
            AutoCalTempCompDat.FactorLow= act.FactorLow;
            AutoCalTempCompDat.TempHigh = act.TempHigh;
            AutoCalTempCompDat.FactorHigh=act.FactorHigh;
        }
        /// <summary>
        /// Sends the object built by GetModbusData from the stability view model. This is the last
        /// write in SetBoundary, so it is skipped if any earlier write throws.
        /// </summary>
        private void setAutoCalStability()
        {
            _sensor.setAutoCalStability(AutoCalStabilityDat.GetModbusData());
        }
        /// <summary>
        /// Pushes the sensor's stability settings into the existing AutoCalStabilityDat instance.
        /// </summary>
        private void getAutoCalStability()
        {
            AutoCalStabilityDat.setData(_sensor.getAutoCalStability());
        }
        #endregion

        #region COMMAND FUNCTIONALITY
        /// <summary>
        /// Resets Boundary AutoCalibration
        /// </summary>
        #region "ResetBoundaryAutoCalibrationCommand"
        public RelayCommand ResetBoundaryAutoCalibrationCommand
        {
            get { return _ResetBoundaryAutoCalibrationCommand ?? (_ResetBoundaryAutoCalibrationCommand = new RelayCommand(ResetBoundaryAutoCalibration, CanResetBoundaryAutoCalibration)); }
        }
        private bool CanResetBoundaryAutoCalibration()
        {
            return IsResetBoundaryAutoCalibrationAble;
        }
        /// <summary>
        /// Writes an offset of 0 at a temperature of 20 and then calls GetBoundary, so every field,
        /// the offset pair included, shows what the sensor reports afterwards. If the write throws,
        /// the re-read is skipped and the old values stay on screen.
        /// </summary>
        private void ResetBoundaryAutoCalibration()
        {
            try
            {

                AutoCalibration boundary = new AutoCalibration();
                boundary.Temperature = 20.0f;
                boundary.Offset = 0.0f;
                _sensor.setAutcalOffset(boundary);
                GetBoundary();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }
        #endregion

        /// <summary>
        ///  Sets Boundary AutoCalibration
        /// </summary>
        #region "SetBoundaryAutoCalibrationCommand" 
        public RelayCommand SetBoundaryAutoCalibrationCommand
        {
            get { return _SetBoundaryAutoCalibrationCommand ?? (_SetBoundaryAutoCalibrationCommand = new RelayCommand(SetBoundaryAutoCalibration, CanSetBoundaryAutoCalibration)); }
        }
        private bool CanSetBoundaryAutoCalibration()
        {
            return IsSetBoundaryAutoCalibrationAble;
        }
        /// <summary>
        /// Sends the offset pair currently held in AutoCalOffsetAct and AutoCalOffsetTempAct. No
        /// re-read follows, so the view keeps showing the values as entered.
        /// </summary>
        private void SetBoundaryAutoCalibration()
        {
            try
            {

                AutoCalibration boundary = new AutoCalibration();
                boundary.Temperature = AutoCalOffsetTempAct;
                boundary.Offset = AutoCalOffsetAct;
                _sensor.setAutcalOffset(boundary);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }
        #endregion

        /// <summary>
        /// Sets Boundary
        /// </summary>
        #region "SetBoundaryCommand"
        public RelayCommand SetBoundaryCommand
        {
            get { return _SetBoundaryCommand ?? (_SetBoundaryCommand = new RelayCommand(SetBoundary, CanSetBoundary)); }
        }
        private bool CanSetBoundary()
        {
            return IsSetBoundaryAble;
        }
        /// <summary>
        /// Writes four groups in a fixed order: the boundary block, the extended block with
        /// AutoCalDelay, temperature compensation, then stability. An exception stops the sequence
        /// where it occurs, so groups already sent stay written on the sensor and the remaining
        /// groups are not sent.
        /// </summary>
        private void SetBoundary()
        {
            try
            {

                // Carries the same ten values that GetBoundary takes from getBoundary, so a read
                // followed by a set returns each of them unchanged unless edited.
                Boundary boundary = new Boundary();
                boundary.AutoCalEnable = AutoCalEnable;
                boundary.BoundaryEnable = BoundaryEnable;
                boundary.AutoCalReloadEnable = AutoCalReloadEnable;
                boundary.UpperBoundary = UpperBoundary;
                boundary.LowerBoundary = LowerBoundary;
                boundary.AutoCalOffset = AutoCalOffset;
                boundary.AutoCalResetVal = AutoCalResetVal;
                boundary.BoundaryRandomOffset = BoundaryRandomOffset;
                boundary.AutoCalBndLow = AutoCalBndLow;
                boundary.BoundaryRandomDeviation = BoundaryRandomDeviation;
                _sensor.setBoundary(boundary);

                BoundaryExtended boundaryExt = new BoundaryExtended();
                boundaryExt.AutoCalDelay = AutoCalDelay;
                _sensor.setBoundaryExtended(boundaryExt);

                setAutoCalTempComp();
                setAutoCalStability();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }
        #endregion

        /// <summary>
        /// Get Boundary
        /// </summary>
        #region "GetBoundaryCommand"
        public RelayCommand GetBoundaryCommand
        {
            get { return _GetBoundaryCommand ?? (_GetBoundaryCommand = new RelayCommand(GetBoundary, CanGetBoundary)); }
        }
        private bool CanGetBoundary()
        {
            return IsGetBoundaryAble;
        }
        /// <summary>
        /// Reads in the order boundary block, active offset, extended block, temperature
        /// compensation, stability, and assigns each value through its property so bound controls
        /// update. A failure part-way leaves earlier properties refreshed and later ones at their
        /// previous values.
        /// </summary>
        private void GetBoundary()
        {
            try
            {
                Boundary bnd = _sensor.getBoundary();
                AutoCalEnable = bnd.AutoCalEnable;
                BoundaryEnable = bnd.BoundaryEnable;
                AutoCalReloadEnable = bnd.AutoCalReloadEnable;
                UpperBoundary = bnd.UpperBoundary;
                LowerBoundary = bnd.LowerBoundary;
                AutoCalOffset = bnd.AutoCalOffset;
                AutoCalResetVal = bnd.AutoCalResetVal;
                BoundaryRandomOffset = bnd.BoundaryRandomOffset;
                AutoCalBndLow = bnd.AutoCalBndLow;
                BoundaryRandomDeviation = bnd.BoundaryRandomDeviation;

                // The active offset comes from its own call, separate from the boundary block read
                // above.
                AutoCalibration autocal = _sensor.getActAutoCalOffset();
                AutoCalOffsetAct = autocal.Offset;
                AutoCalOffsetTempAct = autocal.Temperature;

                BoundaryExtended ext = _sensor.getBoundaryExtended();
                AutoCalDelay = ext.AutoCalDelay;

                // The nested view models are filled last, through setData on the existing
                // instances, so bindings to them keep working.
                getAutoCalTempComp();
                getAutoCalStability();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }
        #endregion
        #endregion
    }
    /// <summary>
    /// Holds the editable temperature-compensation settings. The field initializers are the values
    /// shown until the first successful read replaces them through setData.
    /// </summary>
    public class AutoCalTEmpCompVM : ObservableObject
    {
        private bool _Enable = false;
        private float _TempLow = 20f;
        private float _FactorLow = 0.2f;
        private float _TempHigh = 50f;
        private float _FactorHigh = 1f;

        public bool Enable  // Aktiviert oder deaktiviert die „Temperatur Kompensation“ bzw. die Boundary
        {
            get { return _Enable; }
            set { _Enable = value; RaisePropertyChanged("Enable"); }
        }

        public float TempLow // Niedrigste Temperatur der Temperaturkompensation
        {
            get { return _TempLow; }
            set { _TempLow = value; RaisePropertyChanged("TempLow"); }
        }

        public float FactorLow // Kompensationsfaktor der niedrigsten Temperatur
        {
            get { return _FactorLow; }
            set { _FactorLow = value; RaisePropertyChanged("FactorLow"); }
        }

        public float TempHigh // Wert der höchsten Kompensationstemperatur
        {
            get { return _TempHigh; }
            set { _TempHigh = value; RaisePropertyChanged("TempHigh"); }
        }

        public float FactorHigh // Kompensationsfaktor der höchsten Kompensationstemperatur
        {
            get { return _FactorHigh; }
            set { _FactorHigh = value; RaisePropertyChanged("FactorHigh"); }
        }

        /** get data object for modbus interface */
        public AutoCalibrationTemperatureCompensation getModbusData()
        {
            // Builds a new object on each call from the backing fields. Later edits to this view
            // model therefore do not change an object already returned.
            AutoCalibrationTemperatureCompensation modbusData = new AutoCalibrationTemperatureCompensation();
            modbusData.Enable       = _Enable;    // Aktiviert oder deaktiviert die „Temperatur Kompensation“ bzw. die Boundary
            modbusData.FactorHigh   = _FactorHigh;// Kompensationsfaktor der höchsten Kompensationstemperatur
            modbusData.FactorLow    = _FactorLow;// Kompensationsfaktor der niedrigsten Temperatur
            modbusData.TempLow      = _TempLow; // Niedrigste Temperatur der Temperaturkompensation
            modbusData.TempHigh     = _TempHigh;// Wert der höchsten Kompensationstemperatur
            return modbusData;
        }
        /// <summary>
        /// Assigns through the public setters, so each of the five values raises its own
        /// PropertyChanged.
        /// </summary>
        public void setData(AutoCalibrationTemperatureCompensation dat)
        {
            this.Enable = dat.Enable;   // Aktiviert oder deaktiviert die „Temperatur Kompensation“ bzw. die Boundary
            this.FactorHigh = dat.FactorHigh;// Kompensationsfaktor der höchsten Kompensationstemperatur
            this.FactorLow = dat.FactorLow; // Kompensationsfaktor der niedrigsten Temperatur
            this.TempHigh = dat.TempHigh; // Wert der höchsten Kompensationstemperatur
            this.TempLow = dat.TempLow; // Niedrigste Temperatur der Temperaturkompensation
        }
    }
    /// <summary>
    /// Holds the stability-check settings with the same round trip as the compensation view model.
    /// setData fills it from the sensor, and GetModbusData builds a fresh object to send.
    /// </summary>
    public class AutoCalStabilityVM : ObservableObject
    {
        private bool _Enable = false;    // Aktiviert oder deaktiviert die Stabilitätsüberprüfung des aktiven Blendenwertes.
        private float _TemperatureDeviation = 2.0f; // Maximal zulässige Temperaturabweichung innerhalb der aktiven Stabilitätsüberprü...
        private UInt16 _Prescaler = 36; // Prescaler-Wert für die Ausführung der Stabilitätsüberprüfung. 36 * ca. 100 ms = 3,6 ...
        public bool Enable
        {
            get { return _Enable; }
            set { _Enable = value; RaisePropertyChanged("Enable"); }
        }
        /// <summary>
        /// Prescaler is a UInt16, so it holds 0 to 65535 and is passed to the transfer object
        /// unchanged.
        /// </summary>
        public UInt16 Prescaler
        {
            get { return _Prescaler; }
            set { _Prescaler = value; RaisePropertyChanged("Prescaler"); }
        }
        public float TemperatureDeviation
        {
            get { return _TemperatureDeviation; }
            set { _TemperatureDeviation = value; RaisePropertyChanged("TemperatureDeviation"); }
        }

        /** get data object for modbus interface */
        public AutoCalibrationStability GetModbusData()
        {
            AutoCalibrationStability modbusData = new AutoCalibrationStability();
            modbusData.Enable = _Enable;    // Aktiviert oder deaktiviert die Stabilitätsüberprüfung des aktiven Blendenwertes.
            modbusData.Prescaler = _Prescaler; // Prescaler-Wert für die Ausführung der Stabilitätsüberprüfung. 36 * ca. 100 ms = 3,6 ...
            modbusData.TemperatureDeviation = _TemperatureDeviation;// Maximal zulässige Temperaturabweichung innerhalb der aktiven Stabilitätsüberprü...

            return modbusData;
        }
        public void setData(AutoCalibrationStability dat)
        {
            this.Enable = dat.Enable;   // Aktiviert oder deaktiviert die Stabilitätsüberprüfung des aktiven Blendenwertes.
            this.Prescaler = dat.Prescaler; // Prescaler-Wert für die Ausführung der Stabilitätsüberprüfung. 36 * ca. 100 ms = 3,6 ...
            this.TemperatureDeviation = dat.TemperatureDeviation;// Maximal zulässige Temperaturabweichung innerhalb der aktiven Stabilitätsüberprü...
        }
    }
}
