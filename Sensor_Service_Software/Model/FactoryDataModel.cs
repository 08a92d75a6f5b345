/*
 * Reads and writes a sensor's factory identity fields over Modbus, one field per command run. The
 * string command parameter picks the field, and its text travels in the shared Value property. Set
 * and Get share one CsModbus connection, which the KM and OC helpers also wrap, so plain, customer
 * and PID fields all go over the same link. Writes enter factory mode first and leave it
 * afterwards, while reads run without factory mode. Failures, including a bad date string, go to
 * ExceptionHandler.HandleThemed instead of reaching the caller.
 */
using Sensor_Service_Software.KM;
using SensorData;
using System;

using ModbusLib;
using OcModbusLib;

using Sensor_Service_Software.Converter;

// Custom Helpers
using CsControlsLib.Data;
using CsControlsLib.ViewModel;
using MvvmFoundation.Wpf;
using MvvM_Helpers.ViewModel;
using Utilities;

namespace Sensor_Service_Software.Model
{
    public class FactoryDataModel : DeviceInfoModel
    {
        private CsModbus _modbus;
        private KmModbus _kmModbus;
        private OcModbus _ocModbus;

        private FactoryData _data = new FactoryData();
        private Sensor.CustomerSpecificData _evratoData = new Sensor.CustomerSpecificData();

        private bool _AllowEdit = true;
        public bool AllowEdit
        {
            get { return _AllowEdit; }
            set { _AllowEdit = value; RaisePropertyChanged("AllowEdit"); }
        }

        /// <summary>
        /// Both wrappers are built over the same CsModbus instance, so the factory mode that Set
        /// switches on through _modbus also covers writes made through _kmModbus and _ocModbus.
        /// </summary>
        public FactoryDataModel(CsModbus modbus)
        {
            _modbus = modbus;
            _kmModbus = new KmModbus(modbus);
            _ocModbus = new OcModbus(modbus);
        }

        private RelayCommand<object> _SetCommand;
        public RelayCommand<object> SetCommand
        {
            get
            {
                // Created once on first access, so every binding gets the same command instance
                // and its CanSet check.
                if (_SetCommand == null)
                    _SetCommand = new RelayCommand<object>(Set, CanSet);

                return _SetCommand;
            }
        }

        /// <summary>
        /// Nothing in this class clears this flag, so CanSet keeps the command enabled.
        /// </summary>
        private bool IsSetAble = true;
        private bool CanSet(object parameter)
        {
            return IsSetAble;
        }
        private void Set(object parameter)
        {
            try
            {
                // If entering factory mode throws, the inner try is never reached, so
                // quitFactoryMode is not called and control goes straight to the outer catch.
                _modbus.setFactoryMode();
                try
                {
                    // A parameter that matches no case writes nothing, yet factory mode is still
                    // entered and left. A null parameter throws here and is reported by the outer
                    // catch after the finally block has run.
                    switch (parameter.ToString())
                    {
                        case "SerialNumber": _modbus.setSerial(Value); break;
                        case "PartNumber": _modbus.setPartNum(Value); break;
                        case "HardwareVersion": _modbus.setHwVersion(Value); break;
                        case "ProductionCode": _modbus.setProductionCode(Value); break;
                        // DateTime.Parse reads Value with the current culture. Text it cannot
                        // parse throws FormatException before setProductionDate is called, so the
                        // device gets no write, factory mode is quit and the error is reported.
                        case "ProductionDate": _modbus.setProductionDate(DateTime.Parse(Value)); break;
                        case "CustomerSerial": _kmModbus.SetSerialEvrato(Value); break;
                        case "MaterialNumber": _kmModbus.SetMaterialNumber(Value); break;

                        // OcModbus
                        case "PID PartNumber": _ocModbus.setPidPartNum(Value); break;
                        case "PID HardwareVersion": _ocModbus.setPidHwVersion(Value); break;
                        case "PID SerialNumber": _ocModbus.setPidSerial(Value); break;
                        case "PID ProductionCode": _ocModbus.setPidProductionCode(Value); break;
                        case "PID ProductionDate": _ocModbus.setPidProductionDate(DateTime.Parse(Value)); break;
                        case "PID CalibrationDate": _ocModbus.setPidCalibrationDate(DateTime.Parse(Value)); break;
                    }
                }
                finally
                {
                    // Quit also when the write fails, so the device does not stay in factory mode.
                    _modbus.quitFactoryMode();
                }
            }
            catch (Exception exp)
            {
                ExceptionHandler.HandleThemed(exp);
            }
        }


        private RelayCommand<object> _GetCommand;
        public RelayCommand<object> GetCommand
        {
            get
            {
                if (_GetCommand == null)
                    _GetCommand = new RelayCommand<object>(Get, CanGet);

                return _GetCommand;
            }
        }

        private bool IsGetAble = true;
        private bool CanGet(object parameter)
        {
            return IsGetAble;
        }
        private void Get(object parameter)
        {
            try
            {
                // Reading needs no factory mode, unlike Set. This case list also covers
                // SoftwareVersion and CalibrationDate, which have no write counterpart.
                switch (parameter.ToString())
                {
                    case "SerialNumber": Value = _modbus.getSerial(); break;
                    case "PartNumber": Value = _modbus.getPartNum(); break;
                    case "SoftwareVersion": Value = _modbus.getSwVersion(); break;
                    case "HardwareVersion": Value = _modbus.getHwVersion(); break;
                    // The production code is zero-padded to eight digits, e.g. 1234 becomes
                    // "00001234"; the PID production code below is assigned as returned.
                    case "ProductionCode": Value = _modbus.getProductionCode().ToString("D8"); break;
                    case "ProductionDate": Value = _modbus.getProductionDate().ToString(); break;
                    case "CalibrationDate": Value = _modbus.getCalDate().ToString(); break;
                    case "CustomerSerial": Value = _kmModbus.GetSerialEvrato(); break;
                    case "MaterialNumber": Value = _kmModbus.GetMaterialNumber(); break;

                        // OcModbus
                    case "PID SerialNumber": Value = _ocModbus.getPidSerial();break;
                    case "PID PartNumber": Value = _ocModbus.getPidPartNum();break;
                    case "PID SoftwareVersion": Value = _ocModbus.getPidSwVersion(); break;
                    case "PID HardwareVersion": Value = _ocModbus.getPidHwVersion(); break;
                    case "PID ProductionCode": Value = _ocModbus.getPidProductionCode(); break;
                    case "PID ProductionDate": Value = _ocModbus.getPidProductionDate().ToString(); break;
                    case "PID CalibrationDate": Value = _ocModbus.getPidCalDate().ToString(); break;
                }
            }
            catch (Exception exp)
            {
                ExceptionHandler.HandleThemed(exp);
            }
        }
    }
}
