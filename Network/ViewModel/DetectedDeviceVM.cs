/*
 * Holds one row of the device list as string and number properties that EthernetSearchModel fills
 * from a found device. Each setter stores the value and raises a change notification under the
 * property's own name. Port is the numeric port from the reply, and state holds the connection
 * text that the view checks before accepting a selection.
 */
using System;
using MvvmFoundation.Wpf;

namespace Network.ViewModel
{
    public class DetectedDeviceVM : ObservableObject
    {
        private int _sequenceNumber;
        private string _ipAddress;
        private UInt16 _Port;
        private string _macAddress;
        private string _location;
        private string _type;
        private string _state;

        public DetectedDeviceVM()
        { }

        /// <summary>
        /// Copies every field from another row directly into the backing fields, so no change
        /// notifications are raised.
        /// </summary>
        public DetectedDeviceVM(DetectedDeviceVM dev)
        {

            _sequenceNumber = dev.SequenceNumber;
            _ipAddress = dev.IpAddress;
            _macAddress = dev.MacAddress;
            _location = dev.Location;
            _type = dev.Type;
            _Port = dev.Port;
            _state = dev.state;
        }
        public int SequenceNumber
        {
            get
            {
                return _sequenceNumber;
            }
            set
            {
                _sequenceNumber = value;
                // The name passed to RaisePropertyChanged must match the property name exactly, or
                // bound controls won't refresh.
                RaisePropertyChanged("SequenceNumber");
            }
        }

        public string IpAddress
        {
            get
            {
                return _ipAddress;
            }
            set
            {
                _ipAddress = value;
                RaisePropertyChanged("IpAddress");
            }
        }

        public UInt16 Port
        {
            get
            {
                return _Port;
            }
            set
            {
                _Port = value;
                RaisePropertyChanged("Port");
            }
        }

        public string MacAddress
        {
            get
            {
                return _macAddress;
            }
            set
            {
                _macAddress = value;
                RaisePropertyChanged("MacAddress");
            }
        }

        public string Location
        {
            get
            {
                return _location;
            }
            set
            {
                _location = value;
                RaisePropertyChanged("Location");
            }
        }

        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
                RaisePropertyChanged("Type");
            }
        }
        /// <summary>
        /// The lowercase name "state" is used both in the notification and by the view when it
        /// reads the selected row.
        /// </summary>
        public string state
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
                RaisePropertyChanged("state");
            }
        }
    }
}
