using System;

namespace SensorData
{
    /// <summary>
    /// Object for working with RS485 in sensors
    /// </summary>
    public class Rs485Setting
    {
        /// <summary>
        /// Interface ID
        /// </summary>
        public byte ID { get; set; }
        /// <summary>
        /// Interface Baudrate
        /// 0: 300 baud
        /// 1: 600 baud
        /// 2: 1200 baud
        /// 3: 2400 baud
        /// 4: 4800 baud
        /// 5: 9600 baud
        /// 6: 19200 baud
        /// </summary>
        public byte Baud { get; set; }
        /// <summary>
        /// Stop Bit setting
        /// 0: 1Bit
        /// 1: 2Bit
        /// </summary>
        public byte Stop { get; set; }
        /// <summary>
        /// Parity Setting 
        /// 0: none
        /// 1: odd
        /// 2: even
        /// </summary>
        public byte Par { get; set; }
        /// <summary>
        /// Enables the communication interface 
        /// 0: False
        /// 1: True
        /// </summary>
        public bool Enable { get; set; }
        /// <summary>
        /// Modbus setting, ABCD or CDAB
        /// 43981 = 0xABCD
        /// 52651 = 0xCDAB
        /// </summary>
        public ushort WordOrder { get; set; }

        /// <summary>
        /// A new object always starts from the defaults set in Init.
        /// </summary>
        public Rs485Setting()
        {
            Init();
        }

        /// <summary>
        /// Defaults: ID 1, Baud index 4 (4800 baud), one stop bit, odd parity, interface enabled,
        /// ABCD word order.
        /// </summary>
        public void Init()
        {
            ID = 1;
            Baud = 4;
            Stop = 0;
            Par = 1;
            Enable = true;
            // Same number as eMbWordOrder.ABCD.
            WordOrder = (ushort)eMbWordOrder.ABCD; // 0xABCD
        }
    }
}
