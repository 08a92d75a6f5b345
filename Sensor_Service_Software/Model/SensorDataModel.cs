/*
 * Holds one sensor reading with its display settings, and wraps it for WPF binding.
 * SensorValueModel is a plain data holder; its Update methods and SetDisplayUnit change fields
 * without raising notifications. SensorValueDataViewModel reads and writes the same fields through
 * its Data model, raising a property change after each write. The register unit selection runs
 * through SelectionChangedCommand to SetRegisterUnit, which looks up a unit by its text in
 * RegisterUnitList.
 */
using System.Collections.Generic;

using MvvmFoundation.Wpf;
using MvvM_Helpers.ViewModel;
using SensorData;
using Utilities;

using Sensor_Service_Software.Sensor;
using System;

namespace Sensor_Service_Software.Model
{
    public class SensorValueModel
    {
        public string Name { get; set; }
        public float Value { get; set; }
        public RegisterUnit SelectedRegisterUnit { get; set; }
        public float Min { get; set; }
        public float Max { get; set; }
        public string DisplayUnit { get; set; }
        public string Format { get; set; }
        public List<string> UnitList { get; set; }
        public List<RegisterUnit> RegisterUnitList { get; set; }
        public ushort DisplayUnitIndexRegister { get; set; }

        public void Update(float value)
        {
            Value = value;
        }

        /// <summary>
        /// Copies the current value together with its min and max, so all three come from the same
        /// MinMaxValue.
        /// </summary>
        public void Update(MinMaxValue minMaxValue)
        {
            Value = minMaxValue.Value;
            Min = minMaxValue.Min;
            Max = minMaxValue.Max;
        }

        /// <summary>
        /// The index is cast to int and used as a position in SSUnits.units, so it must be a valid
        /// position in that collection.
        /// </summary>
        public void SetDisplayUnit(uint index)
        {
            DisplayUnit = SSUnits.units[(int)index];
        }
    }

    public class SensorValueDataViewModel : DataViewModel<SensorValueModel>
    {
        public string Name
        {
            get { return Data.Name; }
            set
            {
                Data.Name = value;
                RaisePropertyChanged("Name");
            }
        }

        public float Value
        {
            get { return Data.Value; }
            set
            {
                Data.Value = value;
                RaisePropertyChanged("Value");
            }
        }

        public float Min
        {
            get { return Data.Min; }
            set
            {
                Data.Min = value;
                RaisePropertyChanged("Min");
            }
        }

        public float Max
        {
            get { return Data.Max; }
            set
            {
                Data.Max = value;
                RaisePropertyChanged("Max");
            }
        }

        public RegisterUnit SelectedRegisterUnit
        {
            get { return Data.SelectedRegisterUnit; }
            set
            {
                Data.SelectedRegisterUnit = value;
                RaisePropertyChanged("SelectedRegisterUnit");
            }
        }

        public List<RegisterUnit> RegisterUnitList
        {
            get { return Data.RegisterUnitList; }
            set
            {
                Data.RegisterUnitList = value;
                RaisePropertyChanged("RegisterUnitList");
            }
        }

        /// <summary>
        /// The unit choice is enabled only when there is more than one register unit; a list with 0
        /// or 1 entries gives false. The getter reads Data.RegisterUnitList, so that list must not
        /// be null.
        /// </summary>
        public bool IsRegisterUnitEnabled
        {
            get { return (Data.RegisterUnitList.Count > 1); }
            // The assigned value is ignored. Assigning any value only raises the notification,
            // which makes bindings read the getter again after RegisterUnitList changes.
            set
            {
                RaisePropertyChanged("IsRegisterUnitEnabled");
            }
        }

        public List<string> UnitList
        {
            get { return Data.UnitList; }
            set
            {
                Data.UnitList = value;
                RaisePropertyChanged("UnitList");
            }
        }

        public string DisplayUnit
        {
            get { return Data.DisplayUnit; }
            set
            {
                Data.DisplayUnit = value;
                RaisePropertyChanged("DisplayUnit");
            }
        }

        public string Format
        {
            get { return Data.Format; }
            set
            {
                Data.Format = value;
                RaisePropertyChanged("Format");
            }
        }

        public ushort DisplayUnitIndexRegister
        {
            get { return Data.DisplayUnitIndexRegister; }
            set
            {
                Data.DisplayUnitIndexRegister = value;
                RaisePropertyChanged("DisplayUnitIndexRegister");
            }
        }

        /// <summary>
        /// A null or empty unit leaves the selection unchanged. Otherwise the first entry whose
        /// Unit equals the text becomes SelectedRegisterUnit. If nothing matches, Find returns null
        /// and the old selection stays.
        /// </summary>
        public void SetRegisterUnit(string unit)
        {
            if (string.IsNullOrEmpty(unit))
                return;

            RegisterUnit regUnit = RegisterUnitList.Find(x => x.Unit.Equals(unit));

            if (regUnit != null)
            {
                SelectedRegisterUnit = regUnit;
            }
        }

        /// <summary>
        /// Nothing in this class changes this flag, so the command can always run.
        /// </summary>
        private bool IsSelectionChangedAble = true;
        RelayCommand<object> _SelectionChangedCommand;
        public RelayCommand<object> SelectionChangedCommand
        {
            get { return _SelectionChangedCommand ?? (_SelectionChangedCommand = new RelayCommand<object>(SelectionChanged, CanSelectionChanged)); }
        }

        private bool CanSelectionChanged(object parameter)
        {
            return IsSelectionChangedAble;
        }

        /// <summary>
        /// The parameter is cast to RegisterUnit and only its Unit text is passed on. The selection
        /// therefore becomes the first list entry with that text, not necessarily the object that
        /// was passed. A parameter of another type makes the cast throw, and that exception goes to
        /// ExceptionHandler.HandleThemed.
        /// </summary>
        private void SelectionChanged(object parameter)
        {
            try
            {
                if (parameter != null)
                    SetRegisterUnit(((RegisterUnit)parameter).Unit);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleThemed(ex);
            }
        }
    }
}
