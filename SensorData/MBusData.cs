/*
 * Holds a device's M-Bus settings as bindable properties whose setters store the value and raise
 * PropertyChanged under the property's name, with no range checks.
 */
using MvvmFoundation.Wpf;

namespace SensorData
{
    public class MBusData : ObservableObject
    {
        private byte _primAddr;
        private string _id;
        private byte _medium;
        private byte _br_index;
        private string _mfc;

        /// <summary>
        /// Fills defaults so a new object is usable before any device read: primary address 1, an
        /// eight-digit zero ID, medium 14, baud index 0 and a fixed manufacturer string.
        /// </summary>
        public MBusData()
        {
            _primAddr = 1;
            _id = "00000000";
            _medium = 14;
            _br_index = 0;
            _mfc = "ZENLELIX";
        }

        public byte PrimAddr
        {
            get => _primAddr;
            set
            {
                _primAddr = value;
                RaisePropertyChanged("PrimAddr");
            }
        }
        /// <summary>
        /// Kept as text, so leading zeros such as those in the default survive.
        /// </summary>
        public string ID
        {
            get => _id;
            set
            {
                _id = value;
                RaisePropertyChanged("ID");
            }
        }
        public byte Medium
        {
            get => _medium;
            set
            {
                _medium = value;
                RaisePropertyChanged("Medium");
            }
        }

        public byte Br_index
        {
            get => _br_index;
            set
            {
                _br_index = value;
                RaisePropertyChanged("Br_index");
            }
        }
        public string Mfc
        {
            get => _mfc;
            set
            {
                _mfc = value;
                RaisePropertyChanged("Mfc");
            }
        }
    }
}
