using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;

namespace Network.ViewModel
{
    public class MacAddressVM
    {
        readonly byte[] _bytes;
        private string _addressString;
        
        /// <summary>
        /// The address must have at least 6 bytes.
        /// </summary>
        public MacAddressVM(PhysicalAddress address)
        {
            Address = address;
            _bytes = address.GetAddressBytes();

            _addressString = String.Format("{0:X2}-{1:X2}-{2:X2}-{3:X2}-{4:X2}-{5:X2}", _bytes[0], _bytes[1], _bytes[2],
                _bytes[3], _bytes[4], _bytes[5]);

            // The bytes are reversed and then read little-endian, so the first MAC byte is the
            // most significant. Example: 00-11-22-33-44-55 gives 0x0000001122334455.
            byte[] addressLArray = new byte[6];  // ulong is 8 bytes
            Array.Copy(_bytes, addressLArray, 6);
            addressLArray = addressLArray.Reverse().ToArray(); // change the order, put last colon to begining
            byte[] addressLong = new byte[8];
            Array.Copy(addressLArray, addressLong, 6);
            AddressULong = BitConverter.ToUInt64(addressLong, 0); // creating long adress serves for identyfing devices
        }

        public byte[] Bytes
        {
            get { return _bytes; }
        }

        public PhysicalAddress Address { get; set; }

        public ulong AddressULong { get; set; }

        public string AddressString
        {
            get { return _addressString; }
            set { _addressString = value; }
        }

        /// <summary> To distinquish if it is one of the predefined MacAdresses or a local one </summary>
        public bool IsLocal()
        {
            // Bit 0x02 of the first octet is the IEEE locally administered bit.
            if ((Address.GetAddressBytes()[0] & 0x02) == 0x02) return true;
            return false;
        }

        /// <summary> To create a MAC Adress value from ulong BitConverter </summary>
        public static PhysicalAddress ConvertToPhysicalAddress(ulong value)
        {
            byte[] macAsLong = BitConverter.GetBytes(value);
            byte[] realPhysicalAddress = new byte[6];
            Array.Copy(macAsLong, realPhysicalAddress, 6);
            realPhysicalAddress = realPhysicalAddress.Reverse().ToArray(); // change the order, put last colon to begining
            return new PhysicalAddress(realPhysicalAddress);

        }
  }
}
