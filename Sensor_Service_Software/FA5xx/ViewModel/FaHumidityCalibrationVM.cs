/*
 * Edits the table of humidity calibration points for the connected sensor and moves it between the
 * sensor, XML files and a manual calibration dialog. Construction reads both the point table and
 * the single temperature-compensation point from the sensor. It also subscribes to the "RetCalib"
 * message, so relative humidity is recalculated once a manual calibration writes back a point.
 * Each action is a lazily created RelayCommand gated by its Can* method, and several gates derive
 * from ValuesCount, which has to be kept in step with CalibrationPoints after every change. Each
 * command body catches its exceptions and passes them to ExceptionHandler rather than letting them
 * reach the view.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Sensor_Service_Software.FA5xx.Model;
using Sensor_Service_Software.Fa5xx.View;
using Sensor_Service_Software.Settings;
using Sensor_Service_Software;
using HumCalibration;
using Utilities;
using MvvM_Helpers;
using GalleVex;
using MvvmFoundation.Wpf;
using System.Windows.Threading;
using DevExpress.Xpf.Core;

namespace Sensor_Service_Software.FA5xx.ViewModel
{
    /// <summary>
    /// Builds on FaBaseVM, which supplies the _sensor and _selectedTheme members used by the
    /// commands below.
    /// </summary>
    public class FaHumidityCalibrationVM : FaBaseVM
    {
        /// <summary>
        /// Relative humidity values of the table rows, gathered by the grid's AvgRelHum summary.
        /// </summary>
        public static List<float> avgHumidityList = new List<float>();
        /// <summary>
        /// Row count mirrored for the command gates. It is not tied to the collection
        /// automatically, so every add, remove, clear or replacement of CalibrationPoints has to be
        /// followed by UpdateValuesCount or a direct assignment.
        /// </summary>
        private int _ValuesCount;
        private RelayCommand _SetCalibrationValuesCommand;
        private RelayCommand _GetCalibrationValuesCommand;
        private RelayCommand _CalculateValuesCommand;
        private RelayCommand _DeleteValueCommand;
        private RelayCommand _AddValueUnderSelectedCommand;
        private RelayCommand _AddNewValueCommand;
        private RelayCommand _CalibrateValueCommand;
        private RelayCommand _ClearTableCommand;
        private RelayCommand _SaveSettingsCommand;
        private RelayCommand _LoadSettingsCommand;
        private RelayCommand _CalculateTemperatureCommand;
        private RelayCommand _GetTemperatureCalibrationValuesCommand;
        private RelayCommand _SetTemperatureCalibrationValuesCommand;
        private RelayCommand _SetAllValuesCommand;
        private RelayCommand _GetAllValuesCommand;
        /// <summary>
        /// Enable flags for the commands. Delete, AddValueUnderSelected, AddNewValue,
        /// CalibrateValue, ClearTable and SaveSettings recompute theirs from ValuesCount each time
        /// WPF queries CanExecute; the others are returned as they are.
        /// </summary>
        private bool IsSetCalibrationValuesAble = true;
        private bool IsGetCalibrationValuesAble = true;
        private bool IsCalculateValuesAble = true;
        private bool IsDeleteValueAble = true;
        private bool IsAddValueUnderSelectedAble = true;
        private bool IsAddNewValueAble = true;
        private bool IsCalibrateValueAble = true;
        private bool IsClearTableAble = true;
        private bool IsSaveSettingsAble = true;
        private bool IsLoadSettingsAble = true;
        private bool IsCalculateTemperatureAble = true;
        private bool IsGetTemperatureCalibrationValuesAble = true;
        private bool IsSetTemperatureCalibrationValuesAble = true;
        private bool IsSetAllValuesAble = true;
        private bool IsGetAllValuesAble = true;
        /// <summary>
        /// The table bound to the grid. LoadSettings replaces the whole instance, while the other
        /// commands edit it in place.
        /// </summary>
        private ObservableCollection<SensorCalibrationPoint> _CalibrationPoints = new ObservableCollection<SensorCalibrationPoint>();
        /// <summary>
        /// Starts as a fresh point that is not in the table, so until the view selects a row,
        /// Remove and IndexOf will not find it.
        /// </summary>
        private SensorCalibrationPoint _SelectedCalibrationPoint = new SensorCalibrationPoint();
        private int _ValuesMaximumCount = 10;
        /// <summary>
        /// Temperature-compensation point, which is read, written and saved separately from the
        /// table rows.
        /// </summary>
        private SensorCalibrationPoint _TempCalPoint = new SensorCalibrationPoint();
        private bool _TempCompEnabled = false;
        /// <summary>
        /// The base constructor runs first, so _sensor is ready when GetAllValues reads the sensor
        /// here. The "RetCalib" registration links this view model to the manual calibration view
        /// model, whose Apply sends that message.
        /// </summary>
        public FaHumidityCalibrationVM(NorveMex sensor, Theme selectedTheme) : base(sensor, selectedTheme)
        {
           
            GetAllValues();
            App.Messenger.Register("RetCalib", RetCalib);
        }

        /// <summary>
        /// Setting a new collection raises PropertyChanged so bindings move to the new instance;
        /// callers still have to refresh ValuesCount.
        /// </summary>
        public ObservableCollection<SensorCalibrationPoint> CalibrationPoints
        {
            get { return _CalibrationPoints; }
            set
            {
                _CalibrationPoints = value;
                RaisePropertyChanged("CalibrationPoints");
            }
        }

        /// <summary>
        /// Set from the view's selection. It may be null, and DeleteValue and CalibrateValue check
        /// for that.
        /// </summary>
        public SensorCalibrationPoint SelectedCalibrationPoint
        {
            get { return _SelectedCalibrationPoint; }
            set
            {
                _SelectedCalibrationPoint = value;
                RaisePropertyChanged("SelectedCalibrationPoint");
            }
        }

        public int ValuesMaximumCount
        {
            get { return _ValuesMaximumCount; }
            set
            {
                _ValuesMaximumCount = value;
                RaisePropertyChanged("ValuesMaximumCount");
            }
        }
        public int ValuesCount
        {
            get { return _ValuesCount; }
            set
            {
                _ValuesCount = value;
                RaisePropertyChanged("ValuesCount");
            }
        }

        public SensorCalibrationPoint TempCalPoint
        {
            get { return _TempCalPoint; }
            set
            {
                _TempCalPoint = value;
                RaisePropertyChanged("TempCalPoint");
            }
        }
        public bool TempCompEnabled
        {
            get { return _TempCompEnabled; }
            set
            {
                _TempCompEnabled = value;
                RaisePropertyChanged("TempCompEnabled");

            }
        }
        /// <summary>
        /// Copies the collection size into ValuesCount, so the Can* gates and the index arithmetic
        /// in DeleteValue see the current number of rows.
        /// </summary>
        public void UpdateValuesCount()
        {
            ValuesCount = _CalibrationPoints.Count;
        }
        /// <summary>
        /// Handler for the "RetCalib" message: recomputes relative humidity for every row,
        /// including the one the dialog has just updated.
        /// </summary>
        private void RetCalib()
        {
            CalculateValues();
        }

        #region Set Calibration Values Command

        public RelayCommand SetCalibrationValuesCommand
        {
            get
            {
                if (_SetCalibrationValuesCommand == null)
                    _SetCalibrationValuesCommand = new RelayCommand(
                        SetCalibrationValues,
                        CanSetCalibrationValues);
                return _SetCalibrationValuesCommand;
            }
        }

        private bool CanSetCalibrationValues()
        {
            return IsSetCalibrationValuesAble;
        }

        /// <summary>
        /// Sends the whole table to the sensor in table order, and an empty table sends an empty
        /// list. The CalibrationPoint constructor takes Temp, FrostP, CntM, CntR, CntS, RelHum,
        /// which differs from the SensorCalibrationPoint order used when reading back, so both call
        /// sites must stay matched when fields change.
        /// </summary>
        private void SetCalibrationValues()
        {
            try
            {
                List<CalibrationPoint> calVal = new List<CalibrationPoint>();
                foreach (SensorCalibrationPoint sensorCalibrationPoint in CalibrationPoints)
                {
                    calVal.Add(new CalibrationPoint(sensorCalibrationPoint.Temp,
                            sensorCalibrationPoint.FrostP,
                            sensorCalibrationPoint.CntM,
                            sensorCalibrationPoint.CntR,
                            sensorCalibrationPoint.CntS,
                            (float)sensorCalibrationPoint.RelHum));
                }

                _sensor.setCalVal(calVal);

            }
            catch (Exception exception)
            {
                ExceptionHandler.Handle(exception);
            }
        }

        #endregion

        #region Get Calibration Values Command
        public RelayCommand GetCalibrationValuesCommand
        {
            get
            {
                if (_GetCalibrationValuesCommand == null)
                    _GetCalibrationValuesCommand = new RelayCommand(
                        GetCalibrationValues,
                        CanGetCalibrationValues);
                return _GetCalibrationValuesCommand;
            }
        }

        private bool CanGetCalibrationValues()
        {
            return IsGetCalibrationValuesAble;
        }

        /// <summary>
        /// Reads from the sensor before clearing, so a read that throws leaves the current rows in
        /// place. ValuesCount is assigned from the sensor list directly rather than through
        /// UpdateValuesCount; both give the same number once the loop has added every point.
        /// </summary>
        private void GetCalibrationValues()
        {
            try
            {
                List<CalibrationPoint> calVal = _sensor.getCalVal();
                CalibrationPoints.Clear();
                ValuesCount = calVal.Count;
                // SensorCalibrationPoint takes Temp, CntR, CntS, CntM, FrostP, RelHum in that
                // order, which is not the order of the CalibrationPoint constructor.
                foreach (CalibrationPoint calibItem in calVal)
                {
                    CalibrationPoints.Add(new SensorCalibrationPoint(
                        calibItem.Temp,
                        calibItem.CntR,
                        calibItem.CntS,
                        calibItem.CntM,
                        calibItem.FrostP,
                        (float)calibItem.RelHum));
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.Handle(exception);
            }
        }
        #endregion

        #region Calculate Values Command
        public RelayCommand CalculateValuesCommand
        {
            get
            {
                if (_CalculateValuesCommand == null)
                    _CalculateValuesCommand = new RelayCommand(
                        CalculateValues,
                        CanCalculateValues);
                return _CalculateValuesCommand;
            }
        }

        private bool CanCalculateValues()
        {
            return IsCalculateValuesAble;
        }

        /// <summary>
        /// Recomputes each row's RelHum from its Temp and FrostP with HumCalib.CalcRelHum. If one
        /// row throws, the rows before it keep their new values and the rest keep their old ones.
        /// </summary>
        private void CalculateValues()
        {
            try
            {
                foreach (SensorCalibrationPoint sensorCalibrationPoint in CalibrationPoints)
                {
                    sensorCalibrationPoint.RelHum = HumCalib.CalcRelHum(sensorCalibrationPoint.Temp, sensorCalibrationPoint.FrostP);
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.Handle(exception);
            }

        }
        #endregion

        #region Delete Value Command
        public RelayCommand DeleteValueCommand
        {
            get
            {
                if (_DeleteValueCommand == null)
                    _DeleteValueCommand = new RelayCommand(
                        DeleteValue,
                        CanDeleteValue);
                return _DeleteValueCommand;
            }
        }

        /// <summary>
        /// Also stores the result in IsDeleteValueAble. With zero rows the command is disabled.
        /// </summary>
        private bool CanDeleteValue()
        {
            IsDeleteValueAble = ValuesCount > 0;
            return IsDeleteValueAble;
        }

        /// <summary>
        /// Removes the selected row; Remove returns false and deletes nothing if that point is not
        /// in the table. Only when no row is selected is the last row removed, using ValuesCount -
        /// 1 as the index: with 4 rows it removes index 3, which relies on ValuesCount matching the
        /// collection.
        /// </summary>
        private void DeleteValue()
        {
            try
            {
                if (_SelectedCalibrationPoint != null)
                {
                    CalibrationPoints.Remove(_SelectedCalibrationPoint);
                }
                else if (ValuesCount != 0)
                {
                    CalibrationPoints.RemoveAt(ValuesCount-1);
                }

                UpdateValuesCount();
            }
            catch (Exception exception)
            {
                ExceptionHandler.Handle(exception);
            }
        }
        #endregion

        #region Add Value Under Selected Command

        public RelayCommand AddValueUnderSelectedCommand
        {
            get
            {
                if (_AddValueUnderSelectedCommand == null)
                    _AddValueUnderSelectedCommand = new RelayCommand(
                        AddValueUnderSelected,
                        CanAddValueUnderSelected);
                return _AddValueUnderSelectedCommand;
            }
        }

        /// <summary>
        /// Allows adding while fewer than 10 rows are counted; at 10 the command is disabled.
        /// </summary>
        private bool CanAddValueUnderSelected()
        {
            IsAddValueUnderSelectedAble = ValuesCount < 10;
            return IsAddValueUnderSelectedAble;
        }

        /// <summary>
        /// IndexOf gives -1 when the selected point is not in the table, so the new empty row goes
        /// to index 0; with the selection at index 2 it goes to index 3.
        /// </summary>
        private void AddValueUnderSelected()
        {
            try
            {

                int i = _CalibrationPoints.IndexOf(SelectedCalibrationPoint);
                CalibrationPoints.Insert(i + 1, new SensorCalibrationPoint());
                UpdateValuesCount();
            }
            catch (Exception exception)
            {
                ExceptionHandler.Handle(exception);
            }
        }
        #endregion

        #region Add New Value Command

        public RelayCommand AddNewValueCommand
        {
            get
            {
                if (_AddNewValueCommand == null)
                    _AddNewValueCommand = new RelayCommand(
                        AddNewValue,
                        CanAddNewValue);
                return _AddNewValueCommand;
            }
        }


        private bool CanAddNewValue()
        {
            IsAddNewValueAble = ValuesCount < 10;
            return IsAddNewValueAble;
        }

        /// <summary>
        /// Appends an empty point at the end of the table, under the same limit of 10 rows as
        /// AddValueUnderSelected.
        /// </summary>
        private void AddNewValue()
        {
            try
            {
                CalibrationPoints.Add(new SensorCalibrationPoint());
                UpdateValuesCount();
            }
            catch (Exception exception)
            {
                ExceptionHandler.Handle(exception);
            }
        }
        #endregion

        #region Calibrate Value Command
        public RelayCommand CalibrateValueCommand
        {
            get
            {
                if (_CalibrateValueCommand == null)
                    _CalibrateValueCommand = new RelayCommand(
                        CalibrateValue,
                        CanCalibrateValue);
                return _CalibrateValueCommand;
            }
        }

        private bool CanCalibrateValue()
        {
            IsCalibrateValueAble = ValuesCount > 0;
            return IsCalibrateValueAble;
        }

        /// <summary>
        /// Opens the manual calibration window modally, passing the sensor, the selected row and
        /// the theme; ShowDialog blocks this handler until the window closes. Relative humidity for
        /// the table is recalculated through the "RetCalib" message, not after ShowDialog returns.
        /// </summary>
        private void CalibrateValue()
        {
            try
            {
                if (_SelectedCalibrationPoint != null)
                {
                    FaManualHumidityCalibrationView htcal = new FaManualHumidityCalibrationView(_sensor, _SelectedCalibrationPoint, _selectedTheme);
                    htcal.ShowDialog();
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.Handle(exception);
            }
        }
        #endregion

        #region Clear All Command
        public RelayCommand ClearTableCommand
        {
            get
            {
                if (_ClearTableCommand == null)
                    _ClearTableCommand = new RelayCommand(
                        ClearTable,
                        CanClearTable);
                return _ClearTableCommand;
            }
        }

        private bool CanClearTable()
        {
            IsClearTableAble = ValuesCount > 0;
            return IsClearTableAble;
        }

        /// <summary>
        /// Empties the table locally only; the sensor keeps its values until SetCalibrationValues
        /// runs.
        /// </summary>
        private void ClearTable()
        {
            try
            {
                CalibrationPoints.Clear();
                UpdateValuesCount();
            }
            catch (Exception exception)
            {
                ExceptionHandler.Handle(exception);
            }
        }
        #endregion

        #region Save Settings
        public RelayCommand SaveSettingsCommand
        {
            get
            {
                if (_SaveSettingsCommand == null)
                    _SaveSettingsCommand = new RelayCommand(
                        SaveSettings,
                        CanSaveSettings);
                return _SaveSettingsCommand;
            }
        }

        private bool CanSaveSettings()
        {
            IsSaveSettingsAble = ValuesCount > 0;
            return IsSaveSettingsAble;
        }

        /// <summary>
        /// Writes the table and the temperature-compensation point to the chosen XML file. The
        /// file's folder is stored in ProgramSettings.CalibrationPath, which LoadSettings uses as
        /// its starting folder. Cancelling the dialog leaves everything unchanged.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                SaveFileDialog saveCalPoints = new SaveFileDialog();
                saveCalPoints.DefaultExt = ".xml";
                saveCalPoints.Filter = "XML documents |*.xml";

                bool? result = saveCalPoints.ShowDialog();
                if (result == true)
                {
                    CalPointSettings calPSettings = new CalPointSettings();
                    calPSettings.CalPointList = _CalibrationPoints;
                    calPSettings.TempCalPoint = _TempCalPoint;
                    calPSettings.Save(saveCalPoints.FileName);
                    ProgramSettings.Instance.CalibrationPath = Path.GetDirectoryName(saveCalPoints.FileName);
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.Handle(exception);
            }
        }
        #endregion

        #region Load Settings
        public RelayCommand LoadSettingsCommand
        {
            get
            {
                if (_LoadSettingsCommand == null)
                    _LoadSettingsCommand = new RelayCommand(
                        LoadSettings,
                        CanLoadSettings);
                return _LoadSettingsCommand;
            }
        }

        private bool CanLoadSettings()
        {
            return IsLoadSettingsAble;
        }
        /// <summary>
        /// The stored folder is used only if it still exists; otherwise the dialog picks its own
        /// starting folder. Loading replaces the table and the temperature-compensation point with
        /// the file's contents, and nothing is sent to the sensor until a Set command runs.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                OpenFileDialog loadCalPoints = new OpenFileDialog();
                if (System.IO.Directory.Exists(ProgramSettings.Instance.CalibrationPath))
                {
                    loadCalPoints.InitialDirectory = ProgramSettings.Instance.CalibrationPath;
                }
                bool? result = loadCalPoints.ShowDialog();
                if (result == true)
                {
                    using (new WaitCursor())
                    {
                        CalPointSettings calPSettings = Settings<CalPointSettings>.Load(loadCalPoints.FileName, FileAccess.ReadWrite);
                        // Replacing the collection goes through the property so the grid rebinds.
                        // UpdateValuesCount follows because the new list's size is unrelated to
                        // the old count.
                        CalibrationPoints = calPSettings.CalPointList;
                        UpdateValuesCount();
                        TempCalPoint = calPSettings.TempCalPoint;
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.Handle(exception);
            }
        }
        #endregion

        #region Calculate Temperature Value Command
        public RelayCommand CalculateTemperatureCommand
        {
            get
            {
                if (_CalculateTemperatureCommand == null)
                    _CalculateTemperatureCommand = new RelayCommand(
                        CalculateTemperature,
                        CanCalculateTemperature);
                return _CalculateTemperatureCommand;
            }
        }

        private bool CanCalculateTemperature()
        {
            return IsCalculateTemperatureAble;
        }

        /// <summary>
        /// Same calculation as CalculateValues, applied only to the temperature-compensation point.
        /// </summary>
        private void CalculateTemperature()
        {
            try
            {
                _TempCalPoint.RelHum = HumCalib.CalcRelHum(_TempCalPoint.Temp, _TempCalPoint.FrostP);
            }
            catch (Exception exception)
            {
                ExceptionHandler.Handle(exception);
            }

        }
        #endregion

        #region Get Temperature Calibration Values Command
        public RelayCommand GetTemperatureCalibrationValuesCommand
        {
            get
            {
                if (_GetTemperatureCalibrationValuesCommand == null)
                    _GetTemperatureCalibrationValuesCommand = new RelayCommand(
                        GetTemperatureCalibrationValues,
                        CanGetTemperatureCalibrationValues);
                return _GetTemperatureCalibrationValuesCommand;
            }
        }

        private bool CanGetTemperatureCalibrationValues()
        {
            return IsGetTemperatureCalibrationValuesAble;
        }

        /// <summary>
        /// getTempCompVal fills calVal through the ref argument and returns whether temperature
        /// compensation is on; that flag goes to TempCompEnabled. Assigning a new
        /// SensorCalibrationPoint through TempCalPoint raises PropertyChanged, so its bound fields
        /// refresh.
        /// </summary>
        private void GetTemperatureCalibrationValues()
        {
            try
            {
                CalibrationPoint calVal = new CalibrationPoint();
                TempCompEnabled = _sensor.getTempCompVal(ref calVal);
                TempCalPoint = new SensorCalibrationPoint(
                   calVal.Temp,
                    calVal.CntR,
                    calVal.CntS,
                    calVal.CntM,
                   calVal.FrostP,
                   (float)calVal.RelHum);

            }
            catch (Exception exception)
            {
                ExceptionHandler.Handle(exception);
            }
        }
        #endregion

        #region Set Temperature Calibration Values Command

        public RelayCommand SetTemperatureCalibrationValuesCommand
        {
            get
            {
                if (_SetTemperatureCalibrationValuesCommand == null)
                    _SetTemperatureCalibrationValuesCommand = new RelayCommand(
                        SetTemperatureCalibrationValues,
                        CanSetTemperatureCalibrationValues);
                return _SetTemperatureCalibrationValuesCommand;
            }
        }

        private bool CanSetTemperatureCalibrationValues()
        {
            return IsSetTemperatureCalibrationValuesAble;
        }

        /// <summary>
        /// Sends the temperature-compensation point together with the TempCompEnabled flag in one
        /// call, using the same argument order as SetCalibrationValues.
        /// </summary>
        private void SetTemperatureCalibrationValues()
        {
            try
            {
                CalibrationPoint sensorCalibrationPoint = new CalibrationPoint(
                         _TempCalPoint.Temp,
                         _TempCalPoint.FrostP,
                         _TempCalPoint.CntM,
                         _TempCalPoint.CntR,
                         _TempCalPoint.CntS,
                         (float)_TempCalPoint.RelHum);
                _sensor.setTempCompVal(sensorCalibrationPoint, _TempCompEnabled);
            }
            catch (Exception exception)
            {
                ExceptionHandler.Handle(exception);
            }
        }

        #endregion

        #region Set All Values Command

        public RelayCommand SetAllValuesCommand
        {
            get
            {
                if (_SetAllValuesCommand == null)
                    _SetAllValuesCommand = new RelayCommand(
                        SetAllValues,
                        CanSetAllValues);
                return _SetAllValuesCommand;
            }
        }

        private bool CanSetAllValues()
        {
            return IsSetAllValuesAble;
        }

        /// <summary>
        /// Each called method catches and reports its own exceptions. A failed table write
        /// therefore still lets the temperature-compensation write run, and each failure is
        /// reported separately.
        /// </summary>
        private void SetAllValues()
        {
            try
            {
                SetCalibrationValues();
                SetTemperatureCalibrationValues();
            }
            catch (Exception exception)
            {
                ExceptionHandler.Handle(exception);
            }
        }

        #endregion
        #region Get All Values Command
        public RelayCommand GetAllValuesCommand
        {
            get
            {
                if (_GetAllValuesCommand == null)
                    _GetAllValuesCommand = new RelayCommand(
                        GetAllValues,
                        CanGetAllValues);
                return _GetAllValuesCommand;
            }
        }

        private bool CanGetAllValues()
        {
            return IsGetAllValuesAble;
        }

        /// <summary>
        /// Same pattern for reading: the table is read first, then the temperature-compensation
        /// point. The constructor also runs this, so opening the view queries the sensor.
        /// </summary>
        private void GetAllValues()
        {
            try
            {
                GetCalibrationValues();
                GetTemperatureCalibrationValues();
            }
            catch (Exception exception)
            {
                ExceptionHandler.Handle(exception);
            }
        }
        #endregion

    }
}
