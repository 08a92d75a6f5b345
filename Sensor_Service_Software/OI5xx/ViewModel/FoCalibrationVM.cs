/*
 * Edits the sensor's calibration table of Raw/Calibration pairs. Each pair is wrapped in a
 * FoCalibrationDataVM whose setters write straight into the underlying CalibrationValueModel, so
 * GetCalibrationData can collect the edited models directly. The table is read from FoModbus on
 * construction and by GetCalibrationCmd, rows are added or removed by index up to a maximum of
 * ten, and SetCalibrationCmd writes the rows back with the current time as the date.
 * CalibrationCnt is raised again after each add or delete so the grid's remaining-rows summary is
 * recalculated.
 */
using ModbusLib;
using MvvM_Helpers.ViewModel;
using MvvmFoundation.Wpf;
using Sensor_Service_Software.FO5xx.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Utilities;

namespace Sensor_Service_Software.OI5xx.ViewModel
{
    public class FoCalibrationDataVM : DataViewModel<CalibrationValueModel>
    {
        public FoCalibrationDataVM(CalibrationValueModel item)
            : base(item)
        {
            
        }

        public float Raw
        {
            get { return _Data.Raw; }
            set { _Data.Raw = value; RaisePropertyChanged("Raw"); }
        }

        public float Calibration
        {
            get { return _Data.Calibration; }
            set { _Data.Calibration = value; RaisePropertyChanged("Calibration");}
        }
    }

    public class FoCalibrationVM : FO5xx.ViewModel.FoBaseVM
    {
        /// <summary>
        /// Matches the maximum of ten pairs that FoModbus.GetCalibration decodes.
        /// </summary>
        private const int _calibrationCntMax = 10;

        public FoCalibrationVM(FO5xx.FoModbus sensor) : base(sensor)
        {
            GetCalibration();
        }

        /// <summary>
        /// Read live from the collection. It raises no change itself, so adding or deleting rows
        /// must raise CalibrationCnt explicitly.
        /// </summary>
        public int CalibrationCnt
        {
            get { return _calibration.Count; }
        }

        public int CalibrationCntMax
        {
            get { return _calibrationCntMax; }
        }

        private DateTime _Date;
        public DateTime Date
        {
            get { return _Date; }
            set { _Date = value; RaisePropertyChanged("Date"); }
        }

        private ObservableCollection<FoCalibrationDataVM> _calibration = new ObservableCollection<FoCalibrationDataVM>();
        public ObservableCollection<FoCalibrationDataVM> Calibration
        {
            get { return _calibration; }
            set
            {
                // Assigning the same instance again raises no change.
                if (Object.Equals(value, _calibration)) return;
                _calibration = value;
                RaisePropertyChanged("Calibration");
            }
        }

        private void SetCalibrationData(List<CalibrationValueModel> values)
        {
            // Refills the existing collection instead of replacing it, so bindings to it stay
            // attached.
            _calibration.Clear();
            foreach (CalibrationValueModel value in values)
            {
                _calibration.Add(new FoCalibrationDataVM(value));
            }
            RaisePropertyChanged("Calibration");
        }

        private List<CalibrationValueModel> GetCalibrationData()
        {
            List<CalibrationValueModel> values = new List<CalibrationValueModel>();
            foreach (FoCalibrationDataVM pairDataVM in _calibration)
            {
                // Collects the models themselves, in row order, so edits made through the row view
                // models are included.
                values.Add(pairDataVM.Data);
            }
            return values;
        }

        private RelayCommand<int?> _AddCalibrationItemCmd;
        public RelayCommand<int?> AddCalibrationItemCmd
        {
            get
            {
                if (_AddCalibrationItemCmd == null)
                    _AddCalibrationItemCmd =
                        new RelayCommand<int?>(AddCalibrationItem);
                return _AddCalibrationItemCmd;
            }
        }

        private void AddCalibrationItem(int? rowIndex)
        {
            if (_calibration.Count() == 0)
            {
                // An empty table always gets its first zero pair appended, whatever rowIndex is.
                Calibration.Add(new FoCalibrationDataVM(new CalibrationValueModel(0.0f, 0.0f)));
            }
            else
            {
                if (_calibration.Count() < _calibrationCntMax)
                {
                    if (rowIndex.HasValue && rowIndex.Value < _calibrationCntMax && rowIndex.Value >= 0)
                    {
                        // A new zero pair is inserted after the clicked row, e.g. rowIndex 2
                        // inserts at position 3. With ten rows, nothing is added.
                        Calibration.Insert(rowIndex.Value + 1, new FoCalibrationDataVM(new CalibrationValueModel(0.0f, 0.0f)));
                    }
                }
            }
            this.RaisePropertyChanged("CalibrationCnt");
        }

        private RelayCommand<int?> _DeleteCalibrationItemCmd;
        public RelayCommand<int?> DeleteCalibrationItemCmd
        {
            get
            {
                if (_DeleteCalibrationItemCmd == null)
                    _DeleteCalibrationItemCmd =
                        new RelayCommand<int?>(DeleteCalibrationItem);
                return _DeleteCalibrationItemCmd;
            }
        }

        private void DeleteCalibrationItem(int? rowIndex)
        {
            if (rowIndex.HasValue && rowIndex.Value < _calibrationCntMax && rowIndex.Value >= 0)
            {
                // Removes only an existing row, e.g. with 4 rows index 3 is removed and index 4 is
                // not. CalibrationCnt is still raised for any index from 0 to 9.
                if(!(rowIndex.Value + 1 > _calibration.Count))
                {
                    Calibration.RemoveAt(rowIndex.Value);
                }
                this.RaisePropertyChanged("CalibrationCnt");
            }
        }

        private RelayCommand _GetCalibrationCmd;
        public RelayCommand GetCalibrationCmd
        {
            get
            {
                if (_GetCalibrationCmd == null)
                    _GetCalibrationCmd =
                        new RelayCommand(() => GetCalibration());
                return _GetCalibrationCmd;
            }
        }

        private void GetCalibration()
        {
            CalibrationModel model = _sensor.GetCalibration();
            // The device date is a 32-bit value that CsModbus.ToCSharpTime converts to a DateTime.
            Date = CsModbus.ToCSharpTime(model.Date);
            this.SetCalibrationData(model.CalibrationValues);
        }

        private RelayCommand _SetCalibrationCmd;
        public RelayCommand SetCalibrationCmd
        {
            get
            {
                if (_SetCalibrationCmd == null)
                    _SetCalibrationCmd =
                        new RelayCommand(() => SetCalibration());
                return _SetCalibrationCmd;
            }
        }

        private void SetCalibration()
        {
            List<CalibrationValueModel> values = GetCalibrationData();
            CalibrationModel model = new CalibrationModel();
            // The stored date is the time of writing, not the Date property. The cast to uint fits
            // it into the 32-bit date field.
            model.Date = (uint)CsModbus.ToUnixtime(DateTime.Now);
            model.CalibrationValues = values;

            _sensor.SetCalibration(model);
        }
    }
}
