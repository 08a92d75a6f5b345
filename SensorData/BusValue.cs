/*
 * Lets a view pick one bus value and then one of that value's units. The constructors copy the
 * ValUnit names into ValueNameList, and every change of SelectedValue refills UnitNameList from
 * the matching entry's UnitList and selects its first unit.
 */
using MvvmFoundation.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SensorData
{
    public class BusValue : ObservableObject
    {
        private int _SequenceNumber;
        private List<string> _ValueNameList;
        private string _SelectedValue;
        private List<ValUnit> _mBusValues = new List<ValUnit>();

        private ObservableCollection<string> _UnitNameList = new ObservableCollection<string>();
        /// <summary>
        /// MBusValues must hold at least one entry, and that entry at least one unit, or the
        /// first-element lookups throw ArgumentOutOfRangeException. _mBusValues and the name list
        /// are filled before SelectedValue is set because its setter reads both through UpdateUnit.
        /// </summary>
        public BusValue(List<ValUnit> MBusValues)
        {
            _mBusValues = MBusValues;
            ValueNameList = new List<string>();
            foreach (var value in MBusValues)
            {
                _ValueNameList.Add(value.Value);
            }
            SelectedValue = _ValueNameList[0];
            UpdateUnit();
        }
        /// <summary>
        /// idx indexes MBusValues and unitIdx indexes SSUnits.units, so unitIdx 1 gives "°C"; the
        /// chosen unit need not appear in UnitNameList.
        /// </summary>
        public BusValue(int idx, int unitIdx, List<ValUnit> MBusValues)
        {
            _mBusValues = MBusValues;
            ValueNameList = new List<string>();
            foreach (var value in MBusValues)
            {
                ValueNameList.Add(value.Value);
            }
            SelectedValue = MBusValues[idx].Value;
            UpdateUnit();
            // Must come after UpdateUnit, which would otherwise reset the unit to the first one in
            // the list.
            SelectedUnit = SSUnits.units[unitIdx];
        }

        public int SequenceNumber
        {
            get => _SequenceNumber;
            set
            {
                _SequenceNumber = value;
                RaisePropertyChanged("SequenceNumber");
            }
        }
        public List<string> ValueNameList
        {
            get => _ValueNameList;
            set
            {
                _ValueNameList = value;
            }
        }
        public string SelectedValue
        {
            get => _SelectedValue;
            set
            {
                _SelectedValue = value;
                UpdateUnit();
            }
        }
        public ObservableCollection<string> UnitNameList
        {
            get { return _UnitNameList; }
            set
            {
                _UnitNameList = value;
                RaisePropertyChanged("UnitNameList");
            }
        }
        public String SelectedUnit
        {
            get => _SelectedUnit;
            set
            {
                _SelectedUnit = value;
                RaisePropertyChanged("SelectedUnit");
            }
        }
        private string _SelectedUnit;

        /// <summary>
        /// Clears and refills the same collection rather than replacing it, so bindings to
        /// UnitNameList see the change through its collection events. IndexOf returns the first
        /// match, so with duplicate value names only the first entry's units are shown, and a name
        /// not in the list gives -1 and the lookup throws.
        /// </summary>
        private void UpdateUnit()
        {
            _UnitNameList.Clear();
            int idx = _ValueNameList.IndexOf(_SelectedValue);
            foreach (var unit in _mBusValues[idx].UnitList)
            {
                UnitNameList.Add(unit);
            }
            //Selected entry is always the first one
            SelectedUnit = UnitNameList[0];
        }
    }

    public class ValUnit
    {
        public string Value;
        public List<string> UnitList;

        public ValUnit() { }

        public ValUnit(string val, List<string> units)
        {
            Value = val;
            UnitList = units;
        }
    }
}
