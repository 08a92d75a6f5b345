/*
 * Edits the calibration slots stored on an OC device through the _modbus connection inherited from
 * OcBaseVM. Get reads the descriptions of slots 0 to 14 into CalibrationList and reads the
 * calibration parameter. It then sets both selected indexes to the parameter's SelectedGas and
 * reloads SelectedCalibrationDescription for that slot. Every write, clear, copy and lock command
 * works on _CalibrationDescriptionSelectedIndex, and keeps CalibrationParameter.Data.SelectedGas
 * equal to it before writing the parameter. Clear, copy and lock end with a short pause and a call
 * to Get, so the view shows what the device holds afterwards. Every command catches its exceptions
 * and passes them to ExceptionHandler.Handle.
 */
using System.Collections.ObjectModel;
using System.Threading;
using System;
using System.Windows;

using OcModbusLib;
using DevExpress.Xpf.Core;
using MvvmFoundation.Wpf;

using Sensor_Service_Software.Sensor;
using Utilities;

namespace Sensor_Service_Software.Oc.ViewModel
{
    public class OcCalibrationVM : OcBaseVM
    {
        /// <summary>
        /// Get fills this with 15 entries in slot order, so the position of an entry in the list
        /// equals its device slot index.
        /// </summary>
        public ObservableCollection<CalibrationDescriptionVM> CalibrationList { get; set; } = new ObservableCollection<CalibrationDescriptionVM>();
        /// <summary>
        /// This is a separate object from the entries in CalibrationList; Get refreshes it in place
        /// through Set. Editing it therefore does not change the list entry for the same slot.
        /// </summary>
        private CalibrationDescriptionVM _SelectedCalibrationDescription = new CalibrationDescriptionVM();
        public CalibrationParameterVM CalibrationParameter { get; set; } = new CalibrationParameterVM();
        /// <summary>
        /// This is only loaded from the device when the combobox selection changes. Until then it
        /// holds the values from its constructor: 15 empty points and 10 zero parameters.
        /// </summary>
        public PidCalibrationItemVM SelectedCalibrationItem { get; set; } = new PidCalibrationItemVM();

        private ushort _CalibrationDescriptionSelectedIndex;
        private ushort _CalibrationDescriptionCopiedSelectedIndex;
        /// <summary>
        /// Starts as null, and only its setter assigns it. Copy reads it, so a copy target must
        /// have been chosen before Copy runs.
        /// </summary>
        private CalibrationDescriptionVM _SelectedCalibrationDescriptionCopied;

        /// <summary>
        /// Get runs during construction, so the modbus connection must already be usable. A failure
        /// is handled inside Get, which can leave CalibrationList partly filled.
        /// </summary>
        public OcCalibrationVM(OcModbus modbus) : base(modbus)
        {
            Get();
        }

        /// <summary>
        /// The setter accepts any ushort. Only CalibrationDescriptionComboboxSelectionChanged
        /// checks that the index is below 15.
        /// </summary>
        public ushort CalibrationDescriptionSelectedIndex
        {
            get { return _CalibrationDescriptionSelectedIndex; }
            set
            {
                _CalibrationDescriptionSelectedIndex = value;
                RaisePropertyChanged("CalibrationDescriptionSelectedIndex");
            }
        }

        public ushort CalibrationDescriptionCopiedSelectedIndex
        {
            get { return _CalibrationDescriptionCopiedSelectedIndex; }
            set
            {
                _CalibrationDescriptionCopiedSelectedIndex = value;
                RaisePropertyChanged("CalibrationDescriptionCopiedSelectedIndex");
            }
        }

        public CalibrationDescriptionVM SelectedCalibrationDescription
        {
            get { return _SelectedCalibrationDescription; }
            set
            {
                _SelectedCalibrationDescription = value;
                RaisePropertyChanged("SelectedCalibrationDescription");
            }
        }

        public CalibrationDescriptionVM SelectedCalibrationDescriptionCopied
        {
            get { return _SelectedCalibrationDescriptionCopied; }
            set
            {
                _SelectedCalibrationDescriptionCopied = value;
                RaisePropertyChanged("SelectedCalibrationDescriptionCopied");
            }
        }



        /// <summary>
        /// None of the Is...Able flags in this class is changed after initialization, so every
        /// command here can always execute.
        /// </summary>
        private bool IsGetAble = true;

        RelayCommand _GetCommand;
        public RelayCommand GetCommand
        {
            get { return _GetCommand ?? (_GetCommand = new RelayCommand(Get, CanGet)); }
        }

        private bool CanGet()
        {
            return IsGetAble;
        }

        private void Get()
        {
            try
            {
                // The list is cleared first, so a repeated refresh replaces the 15 entries instead
                // of appending 15 more.
                CalibrationList.Clear();
                for (ushort i = 0; i < 15; i++)
                {
                    CalibrationList.Add(new CalibrationDescriptionVM { Data = _modbus.getPidCalibrationDescription(i) });
                }

                CalibrationParameter.Set(_modbus.getPidCalibrationParameter());
                // SelectedGas is cast to ushort. The chained assignment resets the copy target to
                // the same slot, and raises change notifications for both indexes; for example,
                // SelectedGas 3 puts both indexes on 3.
                CalibrationDescriptionSelectedIndex = CalibrationDescriptionCopiedSelectedIndex = (ushort)CalibrationParameter.Data.SelectedGas;
                // Uses the selected index as this refresh has just set it.
                SelectedCalibrationDescription.Set(_modbus.getPidCalibrationDescription(_CalibrationDescriptionSelectedIndex));
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }



        private bool IsSetAble = true;

        RelayCommand _SetCommand;
        public RelayCommand SetCommand
        {
            get { return _SetCommand ?? (_SetCommand = new RelayCommand(Set, CanSet)); }
        }

        private bool CanSet()
        {
            return IsSetAble;
        }

        /// <summary>
        /// SelectedGas is set to the current index before the parameter is written, so the device's
        /// active slot matches the slot being written. The description, parameter and item are then
        /// written in that order, all for the same index.
        /// </summary>
        private void Set()
        {
            try
            {
                CalibrationParameter.Data.SelectedGas = _CalibrationDescriptionSelectedIndex;
                _modbus.setPidCalibrationDescription(SelectedCalibrationDescription.Data, _CalibrationDescriptionSelectedIndex);
                _modbus.setPidCalibrationParameter(CalibrationParameter.Data);
                // SelectedCalibrationItem.Get copies the edited point and parameter values into
                // its data object before it is sent.
                _modbus.setPidCalibrationItem(SelectedCalibrationItem.Get(), _CalibrationDescriptionSelectedIndex);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }



        private bool IsCalibrationDescriptionComboboxSelectionChangedAble = true;

        RelayCommand _CalibrationDescriptionComboboxSelectionChangedCommand;
        public RelayCommand CalibrationDescriptionComboboxSelectionChangedCommand
        {
            get { return _CalibrationDescriptionComboboxSelectionChangedCommand ?? (_CalibrationDescriptionComboboxSelectionChangedCommand = new RelayCommand(CalibrationDescriptionComboboxSelectionChanged, CanCalibrationDescriptionComboboxSelectionChanged)); }
        }

        private bool CanCalibrationDescriptionComboboxSelectionChanged()
        {
            return IsCalibrationDescriptionComboboxSelectionChangedAble;
        }

        private void CalibrationDescriptionComboboxSelectionChanged()
        {
            try
            {
                // Only indexes 0 to 14 match the slots that Get reads; for example, index 15 does
                // nothing. SelectedCalibrationDescription is not re-read here, only the item and
                // the parameter are.
                if (_CalibrationDescriptionSelectedIndex < 15)
                {
                    SelectedCalibrationItem.Set(_modbus.getPidCalibrationItem(_CalibrationDescriptionSelectedIndex));

                    // Writes the new selection to the device at once, so the device's active slot
                    // follows the combobox.
                    CalibrationParameter.Data.SelectedGas = _CalibrationDescriptionSelectedIndex;
                    _modbus.setPidCalibrationParameter(CalibrationParameter.Data);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }



        private bool IsClearAble = true;

        RelayCommand _ClearCommand;
        public RelayCommand ClearCommand
        {
            get { return _ClearCommand ?? (_ClearCommand = new RelayCommand(Clear, CanClear)); }
        }

        private bool CanClear()
        {
            return IsClearAble;
        }

        /// <summary>
        /// The lock is checked on the selected description. For a locked slot, the exception is
        /// thrown inside the try block, so its message reaches the user through
        /// ExceptionHandler.Handle.
        /// </summary>
        private void Clear()
        {
            try
            {
                if (!SelectedCalibrationDescription.FactoryLock)
                {
                    // Only Yes clears the slot; No and Cancel leave the device unchanged. The
                    // prompt shows the slot as "[index - day.month.year] name".
                    if (ThemedMessageBox.Show("Calibration clearing", "Do you really want to clear the calibration [" + _CalibrationDescriptionSelectedIndex.ToString() + " - " + _SelectedCalibrationDescription.Date.ToString("dd.MM.yyyy") + "] " + _SelectedCalibrationDescription.Name + "?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        _modbus.clearPidCalibrationItem(_CalibrationDescriptionSelectedIndex);
                        // Blocks the calling thread for 500 ms. Get then re-reads all slots and
                        // resets both indexes to the device's SelectedGas.
                        Thread.Sleep(500);
                        Get();
                    }
                }
                else
                {
                    throw new Exception("The calibration [" + _CalibrationDescriptionSelectedIndex.ToString() + " - " + _SelectedCalibrationDescription.Date.ToString("dd.MM.yyyy") + "] " + _SelectedCalibrationDescription.Name + " is locked and can not be cleared");
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }



        private bool IsCopyAble = true;

        RelayCommand _CopyCommand;
        public RelayCommand CopyCommand
        {
            get { return _CopyCommand ?? (_CopyCommand = new RelayCommand(Copy, CanCopy)); }
        }

        private bool CanCopy()
        {
            return IsCopyAble;
        }

        /// <summary>
        /// The lock is checked on the target slot, not the source, because the target is the one
        /// that gets overwritten.
        /// </summary>
        private void Copy()
        {
            try
            {
                if (!_SelectedCalibrationDescriptionCopied.FactoryLock)
                {

                    if (ThemedMessageBox.Show("Calibration copying", "Do you really want to copy the calibration [" + _CalibrationDescriptionSelectedIndex.ToString() + " - " + _SelectedCalibrationDescription.Date.ToString("dd.MM.yyyy") + "] " + _SelectedCalibrationDescription.Name + " to [" + _CalibrationDescriptionCopiedSelectedIndex.ToString() + " - " + _SelectedCalibrationDescriptionCopied.Date.ToString("dd.MM.yyyy") + "] " + _SelectedCalibrationDescriptionCopied.Name + "? ", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // For example, with source 2 and target 5: slot 2 is copied to slot 5, the
                        // selection moves to 5, and the parameter is written with SelectedGas 5.
                        // After the pause, Get reloads everything from the device.
                        _modbus.copyPidCalibrationItem(_CalibrationDescriptionSelectedIndex, _CalibrationDescriptionCopiedSelectedIndex);
                        CalibrationDescriptionSelectedIndex = _CalibrationDescriptionCopiedSelectedIndex;

                        CalibrationParameter.Data.SelectedGas = _CalibrationDescriptionSelectedIndex;
                        _modbus.setPidCalibrationParameter(CalibrationParameter.Data);
                        Thread.Sleep(500);
                        Get();
                    }
                }
                else
                {
                    throw new Exception("The calibration [" + _CalibrationDescriptionCopiedSelectedIndex.ToString() + " - " + _SelectedCalibrationDescriptionCopied.Date.ToString("dd.MM.yyyy") + "] " + _SelectedCalibrationDescriptionCopied.Name + " is locked and can not be replaced");
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }



        private bool IsFactoryLockCheckboxCheckedAble = true;

        RelayCommand _FactoryLockCheckboxCheckedCommand;
        public RelayCommand FactoryLockCheckboxCheckedCommand
        {
            get { return _FactoryLockCheckboxCheckedCommand ?? (_FactoryLockCheckboxCheckedCommand = new RelayCommand(FactoryLockCheckboxChecked, CanFactoryLockCheckboxChecked)); }
        }

        private bool CanFactoryLockCheckboxChecked()
        {
            return IsFactoryLockCheckboxCheckedAble;
        }

        /// <summary>
        /// The lock state is taken from the current FactoryLock value of the selected description.
        /// If it is true the slot is locked, otherwise it is unlocked, so the device follows
        /// whatever the checkbox has just set.
        /// </summary>
        private void FactoryLockCheckboxChecked()
        {
            try
            {
                // The field starts non-null, but the public setter can assign null. In that case
                // nothing is sent to the device.
                if (_SelectedCalibrationDescription != null)
                {
                    if (_SelectedCalibrationDescription.FactoryLock)
                    {
                        _modbus.lockPidCalibrationItem(_CalibrationDescriptionSelectedIndex);
                    }
                    else
                    {
                        _modbus.unlockPidCalibrationItem(_CalibrationDescriptionSelectedIndex);
                    }
                    // After the 100 ms pause, Get re-reads all slots, so the checkbox shows the
                    // lock state stored on the device.
                    Thread.Sleep(100);
                    Get();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }
    }
}
