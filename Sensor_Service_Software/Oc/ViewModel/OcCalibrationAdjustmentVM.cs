/*
 * View models that read and write the device's calibration adjustment over an OcModbus link, plus
 * bindable wrappers around calibration description and parameter records. OcBaseVM holds the
 * connection for its subclasses. OcCalibrationAdjustmentVM loads the adjustment once in its
 * constructor and again on GetCommand, and writes it back on SetCommand. Any exception goes to
 * Handle, so a failed transfer never reaches the caller. PidCalibrationAdjustmentVM exposes Offset
 * and ResponseFactor as properties that read and write straight through to the record that Get
 * replaces and Set sends.
 */
using CsControlsLib.ViewModel;
using MvvmFoundation.Wpf;
using OcModbusLib;
using OcModbusLib.Data;
using System;
using static Utilities.ExceptionHandler;

namespace Sensor_Service_Software.Oc.ViewModel
{
    public class OcBaseVM : ObservableObject
    {
        /// <summary>
        /// Protected so derived view models share the same connection object rather than each
        /// holding their own.
        /// </summary>
        protected OcModbus _modbus;

        public OcBaseVM(OcModbus modbus)
        {
            _modbus = modbus;
        }
    }

    public class OcCalibrationAdjustmentVM : OcBaseVM
    {
        private RelayCommand _GetCommand;
        /// <summary>
        /// Nothing in this class changes this flag, so CanGet always returns true; the same holds
        /// for IsSetAble and CanSet.
        /// </summary>
        private bool IsGetAble = true;
        private RelayCommand _SetCommand;
        private bool IsSetAble = true;


        /// <summary>
        /// Starting with a default record means Offset and ResponseFactor have something to read
        /// even when the first Get fails.
        /// </summary>
        private PidCalibrationAdjustmentVM _CalibrationAdjustment = new PidCalibrationAdjustmentVM();
        public PidCalibrationAdjustmentVM CalibrationAdjustment
        {
            get { return _CalibrationAdjustment; }
            set { _CalibrationAdjustment = value; RaisePropertyChanged("CalibrationAdjustment"); }
        }
        public OcCalibrationAdjustmentVM(OcModbus modbus) : base(modbus)
        {
            // Reads from the device during construction; if the read throws, Handle receives the
            // exception and the default record from the field initializer stays in place.
            Get();
        }

        public RelayCommand GetCommand
        {
            get
            {
                // Created on first access and cached, so every binding gets the same command
                // instance.
                return _GetCommand ??
                    (_GetCommand = new RelayCommand(
                    Get, CanGet));
            }
        }
        private bool CanGet()
        {
            return IsGetAble;
        }
        private void Get()
        {

            try
            {
                // Replaces the whole Data object instead of copying fields, so the wrapper's
                // getters read the newly fetched values.
                CalibrationAdjustment.Data = _modbus.getCalibrationAdjustment();
            }
            catch (Exception exc)
            {
                Handle(exc);
            }
        }
        public RelayCommand SetCommand
        {
            get
            {
                return _SetCommand ??
                    (_SetCommand = new RelayCommand(
                    Set, CanSet));
            }
        }
        private bool CanSet()
        {
            return IsSetAble;
        }
        private void Set()
        {

            try
            {
                // Sends the record currently held, including any edits made through Offset and
                // ResponseFactor since the last Get.
                _modbus.setCalibrationAdjustment(CalibrationAdjustment.Data);
            }
            catch (Exception exc)
            {
                Handle(exc);
            }
        }


    }
    public class PidCalibrationAdjustmentVM : MvvM_Helpers.ViewModel.DataViewModel<PidCalibrationAdjustment>
    {
        public PidCalibrationAdjustmentVM()
        {
            Data = new PidCalibrationAdjustment();

        }
        public float Offset
        {
            get { return Data.Offset; }
            // Writes into Data directly, so the next Set sends the new value without any other
            // step.
            set { Data.Offset = value; RaisePropertyChanged("Offset"); }
        }

        public float ResponseFactor
        {
            get { return Data.ResponseFactor; }
            set { Data.ResponseFactor = value; RaisePropertyChanged("ResponseFactor"); }
        }

    }

    public class CalibrationDescriptionVM : MvvM_Helpers.ViewModel.DataViewModel<PidCalibrationDescription>
    {
        public CalibrationDescriptionVM()
        {
            // Starts with an empty record so the pass-through getters below never read from a null
            // object.
            _Data = new PidCalibrationDescription();
        }

        /// <summary>
        /// Each property reads and writes one field of the wrapped record and raises a change
        /// notice under its own name.
        /// </summary>
        public UInt16 Index { get { return _Data.Index; } set { _Data.Index = value; RaisePropertyChanged("Index"); } }
        public DateTime Date { get { return _Data.Date; } set { _Data.Date = value; RaisePropertyChanged("Date"); } }
        public String Name { get { return _Data.Name; } set { _Data.Name = value; RaisePropertyChanged("Name"); } }
        public Boolean FactoryLock { get { return _Data.FactoryLock; } set { _Data.FactoryLock = value; RaisePropertyChanged("FactoryLock"); } }
        public UInt32 CalibrationType { get { return _Data.CalibrationType; } set { _Data.CalibrationType = value; RaisePropertyChanged("CalibrationType"); } }
    }

    public class CalibrationParameterVM : MvvM_Helpers.ViewModel.DataViewModel<PidCalibrationParameter>
    {
        public CalibrationParameterVM()
        {
            _Data = new PidCalibrationParameter();
        }

        public String PidIdentifier { get { return _Data.PidIdentifier; } set { _Data.PidIdentifier = value; RaisePropertyChanged("PidIdentifier"); } }
        public UInt32 SelectedGas { get { return _Data.SelectedGas; } set { _Data.SelectedGas = value; RaisePropertyChanged("SelectedGas"); } }
        public float PidZero_mV { get { return _Data.PidZero_mV; } set { _Data.PidZero_mV = value; RaisePropertyChanged("PidZero_mV"); } }
        public float PidTk_mV { get { return _Data.PidTk_mV; } set { _Data.PidTk_mV = value; RaisePropertyChanged("PidTk_mV"); } }
    }
}
