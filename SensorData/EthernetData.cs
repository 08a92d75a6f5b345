/*
 * Holds a device's network settings as bindable properties. Each setter stores its value and
 * raises PropertyChanged under the property's name, with no checks or links between properties, so
 * turning DHCP on leaves the address fields as they are.
 */
using MvvmFoundation.Wpf;
using Network.ViewModel;

namespace SensorData
{
    public class EthernetData : ObservableObject
    {
        /// <summary>
        /// Every field starts as null or false until set; the address fields hold view models from
        /// Network.ViewModel.
        /// </summary>
        private bool _isDHCPEnabled;
        private IpAddressVM _ipAddress;
        private MacAddressVM _mac;
        private string _hostName;
        private IpAddressVM _gateway;
        private IpAddressVM _mask;
        private IpAddressVM _dns;

        /// <summary>
        /// Creates an empty set that callers fill property by property.
        /// </summary>
        public EthernetData() { }

        public bool IsDHCPEnabled
        {
            get => _isDHCPEnabled;
            set
            {
                _isDHCPEnabled = value;
                // The string must match the property name exactly, or bindings to this property
                // are not refreshed.
                RaisePropertyChanged("IsDHCPEnabled");
            }
        }

        public IpAddressVM IpAddress
        {
            get => _ipAddress;
            set
            {
                _ipAddress = value;
                RaisePropertyChanged("IpAddress");
            }
        }

        public MacAddressVM Mac
        {
            get => _mac;
            set
            {
                _mac = value;
                RaisePropertyChanged("Mac");
            }
        }

        public string HostName
        {
            get => _hostName;
            set
            {
                _hostName = value;
                RaisePropertyChanged("HostName");
            }
        }

        public IpAddressVM Gateway
        {
            get => _gateway;
            set
            {
                _gateway = value;
                RaisePropertyChanged("Gateway");
            }
        }

        public IpAddressVM Mask
        {
            get => _mask;
            set
            {
                _mask = value;
                RaisePropertyChanged("Mask");
            }
        }

        public IpAddressVM Dns
        {
            get => _dns;
            set
            {
                _dns = value;
                RaisePropertyChanged("Dns");
            }
        }
    }
}
