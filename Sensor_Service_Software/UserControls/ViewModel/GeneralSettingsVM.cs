/*
 * Reads and writes a device's location and next calibration date through a CsModbus link. The
 * constructor loads both values, and three commands reload them, save them, or set the next date
 * to two years after the stored calibration date. That default is only held in the view model
 * until the save command runs. Exceptions go to Handle, or to HandleThemed for the default-date
 * command.
 */
using System;
using CsControlsLib.ViewModel;
using ModbusLib;
using MvvmFoundation.Wpf;
using static Utilities.ExceptionHandler;

namespace Sensor_Service_Software.UserControls.ViewModel
{
    public class GeneralSettingsVM : ObservableObject
    {
        private CsModbus _sensor;

        private String _Location;
        private DateTime _NextCalDate;

        private RelayCommand _SetGeneralSettingsCommand;
        /// <summary>
        /// None of these flags is changed in this class, so all three Can methods return true.
        /// </summary>
        private bool IsSetGeneralSettingsAble = true;
        private RelayCommand _GetGeneralSettingsCommand;
        private bool IsGetGeneralSettingsAble = true;
        private RelayCommand _NextCalDateDefaultCommand;
        private bool IsNextCalDateDefaultAble = true;


        public GeneralSettingsVM(CsModbus modbus)
        {
            this._sensor = modbus;
            // If this read fails, Location stays null and NextCalDate stays at DateTime's default
            // value.
            GetGeneralSettings();
        }

        public String Location
        {
            get { return _Location; }
            set { _Location = value; RaisePropertyChanged("Location"); }
        }

        public DateTime NextCalDate
        {
            get { return _NextCalDate; }
            set { _NextCalDate = value; RaisePropertyChanged("NextCalDate"); }
        }

        public RelayCommand SetGeneralSettingsCommand
        {
            get
            {
                return _SetGeneralSettingsCommand ??
                    (_SetGeneralSettingsCommand = new RelayCommand(
                    SetGeneralSettings, CanSetGeneralSettings));
            }
        }
        private bool CanSetGeneralSettings()
        {
            return IsSetGeneralSettingsAble;
        }
        private void SetGeneralSettings()
        {
            try
            {
                // Location is written before the date, so if the location write throws, the date
                // is not written.
                _sensor.SetLocation(Location);
                _sensor.setNextCalDate(NextCalDate);

            }
            catch (Exception e)
            {
                Handle(e);
            }
        }

        public RelayCommand GetGeneralSettingsCommand
        {
            get
            {
                return _GetGeneralSettingsCommand ??
                    (_GetGeneralSettingsCommand = new RelayCommand(
                    GetGeneralSettings, CanGetGeneralSettings));
            }
        }
        private bool CanGetGeneralSettings()
        {
            return IsGetGeneralSettingsAble;
        }
        private void GetGeneralSettings()
        {
            try
            {
                // The date is read first; if that read throws, Location keeps its previous value.
                NextCalDate = _sensor.getNextCalDate();
                Location = _sensor.GetLocation();
            }
            catch (Exception e)
            {
                Handle(e);
            }
        }


        public RelayCommand NextCalDateDefaultCommand
        {
            get
            {
                return _NextCalDateDefaultCommand ??
                    (_NextCalDateDefaultCommand = new RelayCommand(
                    NextCalDateDefault, CanNextCalDateDefault));
            }
        }
        private bool CanNextCalDateDefault()
        {
            return IsNextCalDateDefaultAble;
        }
        private void NextCalDateDefault()
        {
            try
            {

                DateTime cd = _sensor.getCalDate();
                // AddYears keeps the month and day, except that 29 February becomes 28 February.
                // Only the property changes here; the device gets the new date on the next
                // SetGeneralSettingsCommand.
                NextCalDate = cd.AddYears(2);
            }
            catch (Exception e)
            {
                HandleThemed(e);
            }
        }
    }
}
