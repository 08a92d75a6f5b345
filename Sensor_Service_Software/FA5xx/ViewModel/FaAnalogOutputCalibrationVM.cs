/*
 * Drives calibration of a sensor's analog current outputs over Modbus for each analog channel,
 * plus the 4–20 scaling settings for channels 1 and 2. The constructor detects whether the device
 * uses the old or the new calibration protocol, and every read, write, low, high and test command
 * branches on that stored version. Calibration values are kept per channel in
 * AnalogCalibrationChannel objects, and switching SelectedChannel reloads that channel's values
 * from the device. Calibration commands report failures through ExceptionHandler, while the 4–20
 * commands show the exception message in a message box.
 */
using GalleVex;
using MvvmFoundation.Wpf;
using SensorData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Utilities;

namespace Sensor_Service_Software.FA5xx.ViewModel
{
    public class FaAnalogOutputCalibrationVM : FaBaseVM
    {
        public FaAnalogOutputCalibrationVM(NorveMex sensor) : base(sensor)
        {
            // Creates one AnalogCalibrationChannel per enum value, in enum order, so that Channel
            // can index the list by the selected channel's integer value.
            _channels.AddRange(Enum.GetValues(typeof(eAnalogChannel)).Cast<eAnalogChannel>().Select(channel => new AnalogCalibrationChannel()));
            // Check which version is used and store it.
            if(_sensor.Modbus.IsAnalogCalibrationNew())
            {
                AnalogCalibrationVersion = eAnalogCalibrationVersion.New;
            }
            else
            {
                AnalogCalibrationVersion = eAnalogCalibrationVersion.Old;
            }
            // The version must be set before this first read, because the read picks its Modbus
            // calls from AnalogCalibrationVersion.
            GetAnalogOutputCalibrationValues();
        }

        private eAnalogCalibrationVersion _AnalogCalibrationVersion = eAnalogCalibrationVersion.Old;
        public eAnalogCalibrationVersion AnalogCalibrationVersion
        {
            get { return _AnalogCalibrationVersion; }
            set { _AnalogCalibrationVersion = value; RaisePropertyChanged("AnalogCalibrationVersion"); }
        }

        /// <summary>
        /// Defaults to Ch1, so the constructor's first read loads channel 1.
        /// </summary>
        private eAnalogChannel _SelectedChannel = eAnalogChannel.Ch1;
        public eAnalogChannel SelectedChannel
        {
            get { return _SelectedChannel; }
            set
            {
                _SelectedChannel = value;
                RaisePropertyChanged("SelectedChannel");
                RaisePropertyChanged("Channel");
                // Reloads the newly selected channel from the device. If that fails, the channel
                // keeps the values it held from an earlier read, or its defaults.
                GetAnalogOutputCalibrationValues();
            }
        }

        private List<AnalogCalibrationChannel> _channels = new List<AnalogCalibrationChannel>();
        public AnalogCalibrationChannel Channel
        {
            get
            {
                // Uses the enum's integer value as the list position, which relies on the enum
                // values running 0 to n-1 in the order they were added in the constructor.
                return _channels[(int)_SelectedChannel];
            }
            set
            {
                // Replaces the element for the current channel only; other channels keep their
                // objects.
                _channels[(int)_SelectedChannel] = value;
                RaisePropertyChanged("Channel");
            }
        }

        /// <summary>
        /// Gates the channel-2 half of the 4–20 read and write; when it is false, only Ch1 settings
        /// are transferred.
        /// </summary>
        private bool _AnalogCh2Enabled = false;
        public bool AnalogCh2Enabled
        {
            get { return _AnalogCh2Enabled; }
            set { _AnalogCh2Enabled = value; RaisePropertyChanged("AnalogCh2Enabled"); }
        }

        /// <summary>
        /// Channel-1 setting index, exchanged with AnaSetDat.Index and converted to ushort on
        /// write.
        /// </summary>
        private int _Analog_20ValSetIndex = 4;
        public int Analog_20ValSetIndex
        {
            get { return _Analog_20ValSetIndex; }
            set { _Analog_20ValSetIndex = value; RaisePropertyChanged("Analog_20ValSetIndex"); }
        }

        private int _Analog_20ValCh2SetIndex = 4;
        public int Analog_20ValCh2SetIndex
        {
            get { return _Analog_20ValCh2SetIndex; }
            set { _Analog_20ValCh2SetIndex = value; RaisePropertyChanged("Analog_20ValCh2SetIndex"); }
        }

        /// <summary>
        /// Channel-1 ScaleLow and ScaleHigh from AnaSetDat; the Ch2 pair mirrors these for channel
        /// 2.
        /// </summary>
        private float _Analog4mA;
        public float Analog4mA
        {
            get { return _Analog4mA; }
            set { _Analog4mA = value; RaisePropertyChanged("Analog4mA"); }
        }

        private float _Analog4mACh2;
        public float Analog4mACh2
        {
            get { return _Analog4mACh2; }
            set { _Analog4mACh2 = value; RaisePropertyChanged("Analog4mACh2"); }
        }

        private float _Analog20mA;
        public float Analog20mA
        {
            get { return _Analog20mA; }
            set { _Analog20mA = value; RaisePropertyChanged("Analog20mA"); }
        }

        private float _Analog20mACh2;
        public float Analog20mACh2
        {
            get { return _Analog20mACh2; }
            set { _Analog20mACh2 = value; RaisePropertyChanged("Analog20mACh2"); }
        }

        /// <summary>
        /// The integer values 0, 1 and 2 are cast directly to and from AnaSetDat.ErrorIndex, so
        /// reordering the members changes both what is sent and how read values are interpreted.
        /// </summary>
        public enum eAnalogError
        {
            ErrorLimits = 0,
            ErrorHighLimit,
            ErrorLowLimit
        };
        /// <summary>
        /// One error setting serves both 4–20 channels: a read with channel 2 enabled leaves
        /// channel 2's error index here, and a write sends this same value to both channels.
        /// </summary>
        private eAnalogError _ErrorIdx = eAnalogError.ErrorLimits;
        public eAnalogError ErrorIdx
        {
            get { return _ErrorIdx; }
            set { _ErrorIdx = value; RaisePropertyChanged("ErrorIdx"); }
        }

        private RelayCommand _SetAnalogOutputCalibrationValuesCommand;
        public RelayCommand SetAnalogOutputCalibrationValuesCommand
        {
            get
            {
                return _SetAnalogOutputCalibrationValuesCommand
                    ?? (_SetAnalogOutputCalibrationValuesCommand = new RelayCommand(() => SetAnalogOutputCalibrationValues(), CanSetAnalogOutputCalibrationValues));
            }
        }
        /// <summary>
        /// These private flags are never written, so each calibration command is always executable.
        /// </summary>
        private bool IsSetAnalogOutputCalibrationValuesAble = true;
        private bool CanSetAnalogOutputCalibrationValues()
        {
            return IsSetAnalogOutputCalibrationValuesAble;
        }
        private void SetAnalogOutputCalibrationValues()
        {
            try
            {
                // In the old protocol only the measured low and high values are written, each for
                // the selected channel, followed by an ANRESET state command. In the new protocol
                // the target and measured pairs go out in one Analog4_20Calibration write,
                // followed by QuitAnalog for that channel.
                switch (AnalogCalibrationVersion)
                {
                    case eAnalogCalibrationVersion.Old:
                        {
                            _sensor.Modbus.AnalogCalValLowSet(_SelectedChannel, Channel.CurrentLowIs);
                            _sensor.Modbus.AnalogCalValHighSet(_SelectedChannel, Channel.CurrentHighIs);
                            _sensor.Modbus.AnalogCalSet(AnalogCalState.ANRESET);
                            break;
                        }
                    case eAnalogCalibrationVersion.New:
                        {
                            // Example: with default targets and measured values of 3.9 and 19.8,
                            // this sends (4, 3.9, 20, 19.8) for the selected channel.
                            _sensor.Modbus.SetAnalogCalVal(_SelectedChannel, new Analog4_20Calibration(Channel.CurrentLow, Channel.CurrentLowIs, Channel.CurrentHigh, Channel.CurrentHighIs));
                            _sensor.Modbus.QuitAnalog(_SelectedChannel);
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.Handle(e);
            }
        }

        private RelayCommand _GetAnalogOutputCalibrationValuesCommand;
        public RelayCommand GetAnalogOutputCalibrationValuesCommand
        {
            get
            {
                return _GetAnalogOutputCalibrationValuesCommand
                    ?? (_GetAnalogOutputCalibrationValuesCommand = new RelayCommand(() => GetAnalogOutputCalibrationValues(), CanGetAnalogOutputCalibrationValues));
            }
        }
        private bool IsGetAnalogOutputCalibrationValuesAble = true;
        private bool CanGetAnalogOutputCalibrationValues()
        {
            return IsGetAnalogOutputCalibrationValuesAble;
        }
        private void GetAnalogOutputCalibrationValues()
        {
            try
            {
                // The old protocol returns only the measured values, so the two-argument Update
                // leaves CurrentLow and CurrentHigh as they were (4 and 20 by default). The new
                // protocol returns all four values.
                switch (AnalogCalibrationVersion)
                {
                    case eAnalogCalibrationVersion.Old:
                        float CurrentLowIs = _sensor.Modbus.AnalogCalValLowGet(_SelectedChannel);
                        float CurrentHighIs = _sensor.Modbus.AnalogCalValHighGet(_SelectedChannel);
                        Channel.Update(CurrentLowIs, CurrentHighIs);
                        break;
                    case eAnalogCalibrationVersion.New:
                        Analog4_20Calibration calField = _sensor.Modbus.GetAnalogCalVal(_SelectedChannel);
                        Channel.Update(calField.CurrentLow, calField.CurrentLowIs, calField.CurrentHigh, calField.CurrentHighIs);
                        break;
                }
                // Update writes backing fields without change notifications, so this single
                // "Channel" notification is what makes the view re-read the updated values.
                RaisePropertyChanged("Channel");
            }
            catch (Exception e)
            {
                ExceptionHandler.Handle(e);
            }
        }

        private RelayCommand _SetAnalogOuputCurrentLowCommand;
        public RelayCommand SetAnalogOuputCurrentLowCommand
        {
            get
            {
                return _SetAnalogOuputCurrentLowCommand
                    ?? (_SetAnalogOuputCurrentLowCommand = new RelayCommand(() => SetAnalogOuputCurrentLow(), CanSetAnalogOuputCurrentLow));
            }
        }
        private bool IsSetAnalogOuputCurrentLowAble = true;
        private bool CanSetAnalogOuputCurrentLow()
        {
            return IsSetAnalogOuputCurrentLowAble;
        }
        private void SetAnalogOuputCurrentLow()
        {
            try
            {
                // The old protocol sends only the ANACALLOW state, with no channel or current. The
                // new protocol drives the selected channel at its CurrentLow value, for example 4
                // by default.
                switch(AnalogCalibrationVersion)
                {
                    case eAnalogCalibrationVersion.Old:
                        _sensor.Modbus.AnalogCalSet(AnalogCalState.ANACALLOW);
                        break;
                    case eAnalogCalibrationVersion.New:
                        _sensor.Modbus.SetAnalogCalCurrent(_SelectedChannel, Channel.CurrentLow);
                        break;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.Handle(e);
            }
        }

        private RelayCommand _SetAnalogOutputCurrentHighCommand;
        public RelayCommand SetAnalogOutputCurrentHighCommand
        {
            get
            {
                return _SetAnalogOutputCurrentHighCommand
                    ?? (_SetAnalogOutputCurrentHighCommand = new RelayCommand(() => SetAnalogOutputCurrentHigh(), CanSetAnalogOutputCurrentHigh));
            }
        }
        private bool IsSetAnalogOutputCurrentHighAble = true;
        private bool CanSetAnalogOutputCurrentHigh()
        {
            return IsSetAnalogOutputCurrentHighAble;
        }
        private void SetAnalogOutputCurrentHigh()
        {
            try
            {
                // Mirrors the low step: the old protocol sends the ANACALHIGH state, and the new
                // one sends the selected channel's CurrentHigh (20 by default).
                switch(AnalogCalibrationVersion)
                {
                    case eAnalogCalibrationVersion.Old:
                        _sensor.Modbus.AnalogCalSet(AnalogCalState.ANACALHIGH);
                        break;
                    case eAnalogCalibrationVersion.New:
                        _sensor.Modbus.SetAnalogCalCurrent(_SelectedChannel, Channel.CurrentHigh);
                        break;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.Handle(e);
            }
        }

        private RelayCommand _SetAnalogOutputTestCurrentCommand;
        public RelayCommand SetAnalogOutputTestCurrentCommand
        {
            get
            {
                return _SetAnalogOutputTestCurrentCommand
                    ?? (_SetAnalogOutputTestCurrentCommand = new RelayCommand(() => SetAnalogOutputTestCurrent(), CanSetAnalogOutputTestCurrent));
            }
        }
        private bool IsSetAnalogOutputTestCurrentAble = true;
        private bool CanSetAnalogOutputTestCurrent()
        {
            return IsSetAnalogOutputTestCurrentAble;
        }
        private void SetAnalogOutputTestCurrent()
        {
            try
            {
                // The old AnalogTest call takes no channel, while the new call targets the
                // selected channel; both use TestCurrent, which defaults to 5.
                switch(AnalogCalibrationVersion)
                {
                    case eAnalogCalibrationVersion.Old:
                        _sensor.Modbus.AnalogTest(Channel.TestCurrent);
                        break;
                    case eAnalogCalibrationVersion.New:
                        _sensor.Modbus.SetAnalogTestCurrent(_SelectedChannel, Channel.TestCurrent);
                        break;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.Handle(e);
            }
        }

        /// <summary>
        /// Always returns true, so both 4–20 commands are permanently enabled.
        /// </summary>
        private bool CanBasic()
        {
            return true;
        }

        private RelayCommand _Get4_20CommandCommand;
        public RelayCommand Get4_20Command
        {
            get
            {
                return _Get4_20CommandCommand
                    ?? (_Get4_20CommandCommand = new RelayCommand(() => Get4_20(), CanBasic));
            }
        }

        /// <summary>
        /// Wraps get4_20 so that any Modbus failure shows its message in a box instead of reaching
        /// ExceptionHandler. Properties set before the failure keep their new values.
        /// </summary>
        private void Get4_20()
        {
            try
            {
                get4_20();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        void get4_20()
        {
            // The 4–20 settings are read for the fixed channels Ch1 and Ch2, independent of
            // SelectedChannel.
            AnaSetDat pSetField = _sensor.Modbus.getAnaSettings(SensorData.eAnalogChannel.Ch1);
            this.Analog_20ValSetIndex = pSetField.Index;
            this.ErrorIdx = (eAnalogError)pSetField.ErrorIndex;
            this.Analog4mA = pSetField.ScaleLow;
            this.Analog20mA = pSetField.ScaleHigh;
            if (this.AnalogCh2Enabled)
            { // analog channel 2 get
                pSetField = _sensor.Modbus.getAnaSettings(SensorData.eAnalogChannel.Ch2);
                this.Analog_20ValCh2SetIndex = pSetField.Index;
                // Overwrites the Ch1 error index read above, so ErrorIdx ends up holding channel
                // 2's value.
                this.ErrorIdx = (eAnalogError)pSetField.ErrorIndex;
                this.Analog4mACh2 = pSetField.ScaleLow;
                this.Analog20mACh2 = pSetField.ScaleHigh;
            }
        }

        private RelayCommand _Set4_20CommandCommand;
        public RelayCommand Set4_20Command
        {
            get
            {
                return _Set4_20CommandCommand
                    ?? (_Set4_20CommandCommand = new RelayCommand(() => Set4_20(), CanBasic));
            }
        }

        /// <summary>
        /// Uses the same message-box handling as Get4_20; if the Ch2 write fails, Ch1 has already
        /// been written.
        /// </summary>
        private void Set4_20()
        {
            try
            {
                set4_20();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        void set4_20()
        {
            AnaSetDat pSetField = new AnaSetDat();
            // In the default unchecked context this cast keeps only the low 16 bits, so -1 becomes
            // 65535.
            pSetField.Index = (ushort)Analog_20ValSetIndex;
            pSetField.ErrorIndex = (int)ErrorIdx;
            pSetField.ScaleLow = Analog4mA;
            pSetField.ScaleHigh = Analog20mA;
            this._sensor.Modbus.setAnaSettings(SensorData.eAnalogChannel.Ch1, pSetField);
            if (this.AnalogCh2Enabled)
            { // analog channel 2 set
                // Refills the same AnaSetDat instance with channel-2 values before the second
                // write; ErrorIndex is again the shared ErrorIdx.
                pSetField.Index = (ushort)Analog_20ValCh2SetIndex;
                pSetField.ErrorIndex = (int)ErrorIdx;
                pSetField.ScaleLow = Analog4mACh2;
                pSetField.ScaleHigh = Analog20mACh2;
                this._sensor.Modbus.setAnaSettings(SensorData.eAnalogChannel.Ch2, pSetField);
            }
        }
    }

    /// <summary>
    /// Holds one channel's calibration data: the low and high currents the new protocol drives and
    /// writes (4 and 20 by default), the measured "Is" values exchanged with the device, and a test
    /// current that defaults to 5.
    /// </summary>
    public class AnalogCalibrationChannel : ObservableObject
    {
        private float _CurrentLow = 4.0F;
        private float _CurrentLowIs;
        private float _CurrentHigh = 20.0F;
        private float _CurrentHighIs;
        private float _TestCurrent = 5.0F;

        public float CurrentLow
        {
            get { return _CurrentLow; }
            set { _CurrentLow = value; RaisePropertyChanged("CurrentLow"); }
        }
        public float CurrentLowIs
        {
            get { return _CurrentLowIs; }
            set { _CurrentLowIs = value; RaisePropertyChanged("CurrentLowIs"); }
        }
        public float CurrentHigh
        {
            get { return _CurrentHigh; }
            set { _CurrentHigh = value; RaisePropertyChanged("CurrentHigh"); }
        }
        public float CurrentHighIs
        {
            get { return _CurrentHighIs; }
            set { _CurrentHighIs = value; RaisePropertyChanged("CurrentHighIs"); }
        }
        public float TestCurrent
        {
            get { return _TestCurrent; }
            set { _TestCurrent = value; RaisePropertyChanged("TestCurrent"); }
        }

        /// <summary>
        /// Both Update overloads bypass the property setters and raise no notifications. Callers
        /// must raise a change on the owning property, as GetAnalogOutputCalibrationValues does for
        /// "Channel".
        /// </summary>
        public void Update(float currentLowIs, float currentHighIs)
        {
            _CurrentLowIs = currentLowIs;
            _CurrentHighIs = currentHighIs;
        }

        public void Update(float currentLow, float currentLowIs, float currentHigh, float currentHighIs)
        {
            _CurrentLow = currentLow;
            _CurrentLowIs = currentLowIs;
            _CurrentHigh = currentHigh;
            _CurrentHighIs = currentHighIs;
        }
    }
}
