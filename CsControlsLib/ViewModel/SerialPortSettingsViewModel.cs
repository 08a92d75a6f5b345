using MvvmFoundation.Wpf;
using System.Collections.Generic;
using System.IO.Ports;
using System.Xml.Serialization;

namespace CsControlsLib.ViewModel
{
    /// <summary>
    /// Baud rate, parity and stop bits of a serial port, with the lists to choose them from.
    /// The list positions are the sensor's RS485 setting codes (SensorData.Rs485Setting: baud 0 = 300
    /// to 6 = 19200, parity 0 none / 1 odd / 2 even, stop bits 0 one / 1 two). Stored with
    /// XmlSerializer: only the chosen values are written, the lists are not. The start values are
    /// the sensor's default RS485 setting (SensorData.Rs485Setting.Init: 4800 baud, odd parity, one
    /// stop bit).
    /// </summary>
    public class SerialPortSettingsViewModel : ObservableObject
    {
        private string _PortName;
        private int _Baudrate = 4800;
        private Parity _Parity = Parity.Odd;
        private StopBits _Stopbits = StopBits.One;

        [XmlIgnore]
        public List<int> BaudrateList { get; } = new List<int> { 300, 600, 1200, 2400, 4800, 9600, 19200 };

        /// <summary>
        /// Names of System.IO.Ports.Parity, as the callers parse them.
        /// </summary>
        [XmlIgnore]
        public List<string> ParityList { get; } = new List<string> { Parity.None.ToString(), Parity.Odd.ToString(), Parity.Even.ToString() };

        /// <summary>
        /// Names of System.IO.Ports.StopBits, as the callers parse them.
        /// </summary>
        [XmlIgnore]
        public List<string> StopbitList { get; } = new List<string> { StopBits.One.ToString(), StopBits.Two.ToString() };

        /// <summary>
        /// The COM port the program connects through.
        /// </summary>
        public string PortName
        {
            get { return _PortName; }
            set { _PortName = value; RaisePropertyChanged("PortName"); }
        }

        public int Baudrate
        {
            get { return _Baudrate; }
            set { _Baudrate = value; RaisePropertyChanged("Baudrate"); }
        }

        public Parity Parity
        {
            get { return _Parity; }
            set { _Parity = value; RaisePropertyChanged("Parity"); }
        }

        public StopBits Stopbits
        {
            get { return _Stopbits; }
            set { _Stopbits = value; RaisePropertyChanged("Stopbits"); }
        }
    }
}
