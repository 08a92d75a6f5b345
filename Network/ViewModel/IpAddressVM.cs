using System.Net;

namespace Network.ViewModel
{
    public class IpAddressVM
    {
        private byte[] _bytes;

        public IpAddressVM(IPAddress address)
        {
            Address = address;
            _bytes = address.GetAddressBytes();
            AddressString = ToString();
        }

        public IpAddressVM(byte[] bytes)
        {
            _bytes = bytes;
            AddressString = ToString();
        }

        public IPAddress Address
        {
            get;
            set;
        }

        public string AddressString { get; set; }

        /// <summary>
        /// Each read rebuilds Address and AddressString from the current bytes, so the byte-array
        /// constructor leaves Address null until the first read.
        /// </summary>
        public byte[] Bytes
        {
            get
            {
                Address = new IPAddress(_bytes);
                AddressString = ToString();
                return _bytes;
            }
            set { _bytes = value; }
        }

        public override string ToString()
        {
            return _bytes[0] + "." + _bytes[1] + "." + _bytes[2] + "." + _bytes[3];
        }
    }
}
