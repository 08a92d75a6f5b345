/*
 * Keeps Modbus TCP settings as bindable properties and copies them to and from the plain
 * ModbusTcpSettings struct.
 */
using MvvmFoundation.Wpf;

namespace SensorData
{
    /// <summary>
    /// Each member's value is its own word-order pattern, so casting ABCD to ushort gives 0xABCD
    /// (43981), the same number Rs485Setting stores in its WordOrder.
    /// </summary>
    public enum eMbWordOrder : ushort
    {
        ABCD = 0xABCD,
        CDAB = 0xCDAB,
    }

    public struct ModbusTcpSettings
    {
        public eMbWordOrder WordOrder;
        public uint Id;
        public uint Port;
        public uint SocketTimeout;
    }

    /// <summary>
    /// Settings For Modbus TCPServer
    /// </summary>
    public class ModbusTcpData : ObservableObject
    {
        private uint _port;
        private uint _id;
        private eMbWordOrder _wordOder;

        /// <summary>
        /// TCP Port for Modbus TCP
        /// </summary>
        public uint Port
        {
            get => _port;
            set
            {
                _port = value;
                RaisePropertyChanged("Port");
            }
        }
        /// <summary>
        /// Modbus Id
        /// </summary>
        public uint Id
        {
            get => _id;
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }
        /// <summary>
        /// ModBus Word Order
        /// </summary>
        public eMbWordOrder WordOder
        {
            get => _wordOder;
            set
            {
                _wordOder = value;
                RaisePropertyChanged("WordOder");
            }
        }

        /// <summary>
        /// Copies Id, Port and word order into a new struct; SocketTimeout has no backing field
        /// here and stays 0.
        /// </summary>
        public ModbusTcpSettings GetSettings()
        {
            var Set = new ModbusTcpSettings();
            Set.Id = _id;
            Set.Port = _port;
            Set.WordOrder = _wordOder;
            return Set;
        }

        /// <summary>
        /// Assigns through the properties so each one raises PropertyChanged; the struct's
        /// SocketTimeout is ignored, and the argument arrives as a copy.
        /// </summary>
        public void Set(ModbusTcpSettings set)
        {
            Id = set.Id;
            Port = set.Port;
            WordOder = set.WordOrder;
        }

    }
}
