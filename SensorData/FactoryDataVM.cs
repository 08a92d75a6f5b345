/*
 * Wraps a FactoryData record in a bindable view model. Each property reads and writes the wrapped
 * record and raises a notification under the view model's own name, so SwVersion and HwVersion
 * forward to SoftwareVersion and HardwareVersion. Type is derived from the code signature through
 * SensorType instead of being stored.
 */
using MvvM_Helpers.ViewModel;
using System;

namespace SensorData
{
    public class FactoryDataVM : DataViewModel<FactoryData>
    {
        /// <summary>
        /// Starts with an empty record, so strings are null, numbers 0 and dates DateTime.MinValue
        /// until set.
        /// </summary>
        public FactoryDataVM()
        {
            _Data = new FactoryData();
        }

        public uint ProductionCode
        {
            get => Data.ProductionCode;
            set
            {
                Data.ProductionCode = value;
                RaisePropertyChanged("ProductionCode");
            }
        }
        public string SerialNumber
        {
            get => _Data.SerialNumber;
            set
            {
                _Data.SerialNumber = value;
                RaisePropertyChanged("SerialNumber");
            }
        }
        public string SwVersion
        {
            get => _Data.SoftwareVersion;
            set
            {
                _Data.SoftwareVersion = value;
                RaisePropertyChanged("SwVersion");
            }
        }
        public string HwVersion
        {
            get => _Data.HardwareVersion;
            set
            {
                _Data.HardwareVersion = value;
                RaisePropertyChanged("HwVersion");
            }
        }
        public string PartNumber
        {
            get => _Data.PartNumber;
            set
            {
                _Data.PartNumber = value;
                RaisePropertyChanged("PartNumber");
            }
        }
        public DateTime ProductionDate
        {
            get => _Data.ProductionDate;
            set
            {
                _Data.ProductionDate = value;
                RaisePropertyChanged("ProductionDate");
            }
        }
        public DateTime CalibrationDate
        {
            get => _Data.CalibrationDate;
            set
            {
                _Data.CalibrationDate = value;
                RaisePropertyChanged("CalibrationDate");
            }
        }

        public uint CodeSignature
        {
            get => _Data.CodeSignature;
            set
            {
                _Data.CodeSignature = value;
                RaisePropertyChanged("CodeSignature");
            }
        }

        /// <summary>
        /// Recomputed on every read: the signature is looked up in SensorType's table, and an
        /// unmatched one yields the description of eType.unknown. The wrapped record's Type field
        /// is not read here, and this property has no setter and raises no notification of its own.
        /// </summary>
        public string Type
        {
            get => SensorType.GetTypeName(_Data.CodeSignature);
        }
    }
}
