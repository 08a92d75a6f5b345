/*
 * Shared logic for the offset pages. Subclasses fill Offsets with entries that each name a
 * register. The get and set commands walk that list, reading or writing one float per entry
 * through KmModbus, and pass errors to ExceptionHandler.
 */
using MvvmFoundation.Wpf;
using System.Collections.ObjectModel;
using System;
using Utilities;

namespace Sensor_Service_Software.KM.ViewModel
{
    public class KmOffsetBaseVM : KmBaseVM
    {
        // Get offsets command
        private RelayCommand _GetOffsetsCommand;
        /// <summary>
        /// Never changed here, so both commands stay enabled.
        /// </summary>
        private bool IsGetOffsetsAble = true;

        // Set offsets command
        private RelayCommand _SetOffsetsCommand;
        private bool IsSetOffsetsAble = true;

        // all offsets property
        private ObservableCollection<ValueOffsetDataVM> _Offsets = new ObservableCollection<ValueOffsetDataVM>();

        public KmOffsetBaseVM(KmModbus modbus) : base(modbus)
        {
        
        }

        public ObservableCollection<ValueOffsetDataVM> Offsets
        {
            get { return _Offsets; }
            set 
            { 
                _Offsets = value; 
                RaisePropertyChanged("Offsets");
            }
        }

        // Get offsets command
        public RelayCommand GetOffsetsCommand
        {
            // Created on first access and cached, so bindings share one instance.
            get { return _GetOffsetsCommand ?? (_GetOffsetsCommand = new RelayCommand(GetOffsets, CanGetOffsets)); }
        }

        private bool CanGetOffsets()
        {
            return IsGetOffsetsAble;
        }
        /// <summary>
        /// Protected so subclass constructors can load values once their list is filled.
        /// </summary>
        protected void GetOffsets()
        {
            try
            {
                // An exception stops the loop: entries already read keep their new values, and
                // later ones keep their old ones.
                foreach (ValueOffsetDataVM v in Offsets)
                {
                    v.Value = _sensor.getFloat(v.Register);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        // Set offset command
        public RelayCommand SetOffsetsCommand
        {
            get { return _SetOffsetsCommand ?? (_SetOffsetsCommand = new RelayCommand(SetOffsets, CanSetOffsets)); }
        }

        private bool CanSetOffsets()
        {
            return IsSetOffsetsAble;
        }
        private void SetOffsets()
        {
            try
            {
                // Writes follow list order, so a failure leaves earlier registers written and
                // later ones untouched.
                foreach (ValueOffsetDataVM v in Offsets)
                {
                    _sensor.setFloat(v.Register, v.Value);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

    }
}
