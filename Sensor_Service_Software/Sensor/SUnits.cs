/*
 * Bindable unit choices for temperature, pressure and absolute humidity. Each choice is a copy of
 * the matching SSUnits list plus a selected entry that starts at that list's first element.
 */
using CsControlsLib.ViewModel;
using MvvmFoundation.Wpf;
using SensorData;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Sensor_Service_Software.Sensor
{
    /// <summary>
    /// ViewModel for the  units.
    /// </summary>
    public class SUnits : ObservableObject
    {

        /// <summary>
        /// The new List copies the elements, so changes to this list do not alter the SSUnits list
        /// it came from; the same holds for the other two lists.
        /// </summary>
        private List<String> _UnitTempList = new List<string>(SSUnits.UnitTempList);
        public List<String> UnitTempList
        {
            get { return _UnitTempList; }
        }

        /// <summary>
        /// Starts on the first entry, so the SSUnits list must be non-empty or construction throws.
        /// </summary>
        private string _SelectedUnitTemp = SSUnits.UnitTempList[0];
        public string SelectedUnitTemp
        {
            get { return _SelectedUnitTemp; }
            // Takes any string without checking that it appears in UnitTempList; the other two
            // setters behave the same way.
            set { _SelectedUnitTemp = value; RaisePropertyChanged("SelectedUnitTemp"); }
        }

        private List<String> _UnitPresList = new List<string>(SSUnits.UnitPresList);
        public List<String> UnitPresList
        {
            get { return _UnitPresList; }
        }

        private string _SelectedUnitPres = SSUnits.UnitPresList[0];
        public string SelectedUnitPres
        {
            get { return _SelectedUnitPres; }
            set { _SelectedUnitPres = value; RaisePropertyChanged("SelectedUnitPres"); }
        }

        private List<String> _UnitAbshumList = new List<string>(SSUnits.UnitAbsHumList);
        public List<String> UnitAbshumList
        {
            get { return _UnitAbshumList; }
        }

        private string _SelectedUnitAbsHum = SSUnits.UnitAbsHumList[0];
        public string SelectedUnitAbsHum
        {
            get { return _SelectedUnitAbsHum; }
            set { _SelectedUnitAbsHum = value; RaisePropertyChanged("SelectedUnitAbsHum"); }
        }

      
    }
}
