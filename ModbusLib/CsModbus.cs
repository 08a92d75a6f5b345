//
// File  : CsModbus.cs
//
// Purpose: Interface for devices using modbus
//          Change from old libraryversion:
//          Interface is no longer fixed to serial (COM Port)
//
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.NetworkInformation;
using System.IO.Ports;
using System.Net;
using System.Threading;

namespace ModbusLib
{
    public class CsModbus : IDisposable
    {
        // Note: Keep these constants compatible with ModbusStreamReader.cs & ModbusStreamWriter.cs

        /// <summary>
        /// Offset add for production unit
        /// </summary>
        public const ushort PRODOFFSET_BASIC = 60000;

        public const ushort MOD_ADR_SERIAL = 0;

        /// <summary>
        /// Production copies sit at 60000 + 2 * address. Serial 0 gives 60000, HW version 4 gives
        /// 60008, production code 6 gives 60012, production date 8 gives 60016, calibration date 10
        /// gives 60020 and part number 12 gives 60024.
        /// </summary>
        public const ushort MOD_ADR_SERIAL_PROD =
            (ushort)(PRODOFFSET_BASIC + 2 * MOD_ADR_SERIAL);

        public const ushort MOD_ADR_SW_VERSION = 2;

        public const ushort MOD_ADR_HW_VERSION = 4;
        public const ushort MOD_ADR_HW_VERSION_PROD = (ushort)(PRODOFFSET_BASIC +
                                                               2 * MOD_ADR_HW_VERSION);


        // Define the production code
        // QS:0 or empty field is allowed, but reserved!
        // from 1 - 99 is our internal area for production and maintenance
        // from 100 - 65535 is for user defined area
        // Remarks:
        //   - Parameter of the BinFile Area destination
        //     BinFileHandlingStart has changed
        //   - Writing a zero value will start the production mode
        public const ushort MOD_ADR_PRODUCTION_CODE = 6;

        public const ushort MOD_ADR_PRODUCTION_CODE_PROD =
            (ushort)(PRODOFFSET_BASIC + 2 * MOD_ADR_PRODUCTION_CODE);

        // Calibration Date
        public const ushort MOD_ADR_CAL_DATE = 10;
        public const ushort MOD_ADR_CAL_DATE_PROD =
            (ushort)(PRODOFFSET_BASIC + 2 * MOD_ADR_CAL_DATE);

        // Calibration Date (new Sensor)
        public const ushort MOD_ADR_NEXTCAL_DATE = 2032;

        // Alte Sensorfirmware
        // 0040020Ah,	Next calibration date				No values are not allowed (modulo 4), maximum of 32 values, default = 04.03.2003
        // Next Calibation


        // Part Number
        public const ushort MOD_ADR_PART_NUM = 12;

        public const ushort MOD_ADR_PART_NUM_PROD =
            (ushort)(PRODOFFSET_BASIC + 2 * MOD_ADR_PART_NUM); // note that it is a 32-bit-Value!


        // Production Date
        public const ushort MOD_ADR_PRODUCTION_DATE = 8;
        public const ushort MOD_ADR_PRODUCTION_DATE_PROD =
            (ushort)(PRODOFFSET_BASIC + 2 * MOD_ADR_PRODUCTION_DATE);


        // PCB Serial Number
        public const ushort MOD_ADR_PCBSERIAL = 60072; //60072	PCB Serial Number				well chip def. serial = 0

        public const ushort MOD_ADR_OPTIONBOARD = 28;


        // Write to the flash memory
        // A Value has to be written to this address to activate the operation
        // Write to the EEPROM memory
        // A Value has to be written to this address to activate the operation
        public const ushort MOD_ADR_Write_FLASH = 61068;


        // Erase the backup memory (where the bootloader is stored)
        // A Value has to be written to this address to activate the operation
        public const ushort MOD_ADR_ERASEBOOTLOADER = 60496;



        // Erasing the EEPROM memory (All settings)
        // A Value has to be written to this address to activate the operation
        // Clear the EEPROM memory
        // A Value has to be written to this address to activate the operation
        public const ushort MOD_ADR_FACTORY = 64444;

        public const ushort MOD_ADR_RESET_DEV = 64448;
        public const ushort MOD_ADR_RESET_DEV_TO_BOOT = 64452;
        public const ushort MOD_ADR_CLEAR_EEPROM = 64476;




        // Code signature
        public const ushort MOD_ADR_CODESIGNATURE = 65000;
        public const ushort MOD_ADR_CODESIG_APP = 16;


        // Blockweises Flashen
        // Write a block of data into the external flash memory at the given address.
        public const ushort
            MOD_ADR_ERASEExtFLASH = 3498; // Erase E-Flash
        // Write a block of data into the external flash memory at the given address.
        public const ushort MOD_ADR_WriteExtFLASH = 3500; // Write to E-Flash



        // Erase Block
        public const ushort MOD_ADR_ERASE_FLASH = 62600;


        // Modbus settings
        public const ushort MOD_ADR_MODBUS_SETTING = 2000; // unsigned int slave id in data U16 A0 04
        // unsigned int word order in data U16 A4 04
        public const ushort MOD_ADR_MODBUS_WORDORDER = 2004;

        // Analog output settings
        public const ushort MOD_ADR_ANA_SET = 2006;

        // Measurement location
        public const ushort MOD_ADR_LOCATION = 2024;

        // Display settings
        public const ushort MOD_ADR_DISPSET = 2060;

        // Display language
        public const ushort MOD_ADR_LANGUAGE = 2064;

        // Alarm settings
        public const ushort MOD_ADR_ALARMSET = 2070;

        // Reset to factory settings
        public const ushort MOD_ADR_RESET_FACTORY = 2112;

        // unsigned int in data U16 52 04
        public const ushort MOD_ADR_MODBUS_MBWORDSWAPACT = 2499;

        // @SIGH00239
        // - 2 times unsigned int in data U16 52 04
        public const ushort MOD_ADR_MBUS_DAT = 3000;

        // @SIGH00235
        // N-times unsigned int in data U16 52 04
        public const ushort MOD_ADR_MBUS_VAL = 3010;

        //
        // @SIGH00249#
        // Needed for new sensors
        //
        public const ushort MOD_ADR_ETH_DHCP =
            3200; // float in data 00 00 3F C0
        public const ushort MOD_ADR_ETH_Mac_0 = 3202;
        public const ushort MOD_ADR_ETH_Mac_1 = 3204;
        public const ushort MOD_ADR_ETH_Mac_0_wr = 60040;
        public const ushort MOD_ADR_ETH_Mac_1_wr = 60044;
        public const ushort MOD_ADR_ETH_IP = 3206; // eth - ip address example: WO_MIRRORED: 02 01 01 0A C0 A8

        public const ushort MOD_ADR_ETH_Mask =
            3208; // eth - (class B or C) example: WO_MIRRORED: 00 00 01 FF FF FF
        public const ushort MOD_ADR_ETH_Gateway = 3210; // eth - ip address gateway example for class B: WO_MIRRORED: 02 00 01 01 A8 C0
        public const ushort MOD_ADR_ETH_Dns = 3212; // eth - ip address dns example for class B: WO_MIRRORED: 08 00 08 08 08 08
        public const ushort MOD_ADR_ETH_HostName = 3214; // reg 3214..3221 - hostname
        public const ushort MOD_ADR_ETH_MBTCPUI = 3222; // unsigned int in data 00 00 00 00

        public const ushort MOD_ADR_ETH_MBTCPPort = 3224; // unsigned int in data 00 00 01 F6
        public const ushort MOD_ADR_ETH_MBTCORDER = 3226; // word swap for ethernet connection: Default 0x8020, [R/W], 2 bytes
        public const ushort MOD_ADR_ETH_MBTCPTIMEOUT = 3228; // unsigned int in data 00 00 3C 00

        // write a non-zero (65280 for reset) value to store the ethernet changes
        public const ushort MOD_ADR_ETH_STORE = 3298; // store the actual settings for ethernet connection: Default 0xFF00, [R/W], 2 bytes

        public const ushort MOD_ADR_ACTUAL_IP_SETTINGS = 3300; // read the actual settings for ethernet connection: 14 words (enter + reset)
        public const ushort MOD_ADR_ETH_IP_ACTUAL =
            3306; // eth - ip address actual		WO_MIRRORED:	02 01 01 0A 0A 01 28 00 DB 4A 54 0D C0 A8

        // analog

        // Values:
        //   ANLG_MEASURE       (0)
        //   ANLG_CAL_40_ZERO   (1)
        //   ANLG_CAL_200       (2)
        public const ushort MOD_ADR_AnalogState = 60500;

        // float in data (mA output s.a., in the data example 4.19mA)
        public const ushort MOD_ADR_AnalogCurrentTest = 60504;

        // float in data (mA input s.a.)
        public const ushort MOD_ADR_AnalogCalLowVal = 60508;
        public const ushort MOD_ADR_AnalogCalHighVal = 60512;

        public const ushort MOD_ADR_AnalogCalLowValCh2 = 60516;
        public const ushort MOD_ADR_AnalogCalHighValCh2 = 60518;

        // unsigned int in data (0x0A = 10 = 1 sec)
        public const ushort MOD_ADR_MB_TIMEOUT = 60514;


        // float in data (mA once value only s.a.)
        public const ushort MOD_ADR_AnalogCalibration = 62100;

        // float in data (mA once value only s.a.)
        public const ushort MOD_ADR_AnalogTest = 62102;

        // unsigned int in data (value is not checked)
        public const ushort MOD_ADR_AnalogQuit = 62104;

        // unsigned int in data (value is not checked)
        public const ushort MOD_ADR_AnalogTimeOut = 62106;

        // MB_LENGTH_SETCALAIN              16  // mA_0, Current_0, mA_1, Current_1 float
        // Setup Channel 1
        // Setup Channel 2
        public const ushort MOD_ADR_AnalogSetCalVal = 62108;



        // Test: Relais
        public const ushort MOD_ADR_RELAIS = 62700;
        public const ushort MOD_ADR_RELAIS_CK = 62701;

        // Display Test/Touch
        // Enable Writing to Display
        public const ushort MOD_ADR_DISP_TEST = 62710;

        // Read's back touch State
        public const ushort MOD_ADR_Touch = 62711;


        // Pressure sensor keller serial
        public const ushort MOD_ADR_PRESS_SENSOR_SERIAL = 5000;
        public const ushort MOD_ADR_PRESS_SENSOR_MIN_RANGE = 5002;

        /// \brief Max pressure range
        /// 
        /// \note Unit is mbar
        public const ushort MOD_ADR_PRESS_SENSOR_MAX_RANGE = 5004;

        // Pressure sensor keller type
        // ModbusTyp = ModbusStart + 6;
        public const ushort MOD_ADR_PRESS_SENSOR_TYPE = 5006;

        private SerialPort _serialPort;

        public CsModbus()
        {
        }

        public CsModbus(SerialPort serialPort, byte slaveId = 1, SensorData.eMbWordOrder wordOrder = SensorData.eMbWordOrder.CDAB)
        {
            // The serial constructors keep the port so Dispose can close it. The network
            // constructors leave SerialPort null.
            Interface = new ModbusSerial(serialPort, slaveId);
            _serialPort = serialPort;
            WordOrder = wordOrder;
        }

        public CsModbus(SerialPort serialPort, System.Threading.Semaphore semaphore, int wait_time = 100, byte slaveId = 1, SensorData.eMbWordOrder wordOrder = SensorData.eMbWordOrder.CDAB)
        {
            // The secured variants share the given semaphore with other users of the same line,
            // and wait_time is passed to the serial wrapper.
            Interface = new ModbusSerial_Secured(serialPort, semaphore, wait_time, slaveId);
            _serialPort = serialPort;
            WordOrder = wordOrder;
        }

        public CsModbus(string ipAddress, ushort port = 502, byte slaveId = 1, SensorData.eMbWordOrder wordOrder = SensorData.eMbWordOrder.CDAB)
        {
            Interface = new ModbusTCP(ipAddress, port, slaveId);
            WordOrder = wordOrder;
        }

        public CsModbus(string ipAddress, System.Threading.Semaphore semaphore, ushort port = 502, byte slaveId = 1, SensorData.eMbWordOrder wordOrder = SensorData.eMbWordOrder.CDAB)
        {
            Interface = new ModbusTCP_Secured(ipAddress, port, semaphore, slaveId);
            WordOrder = wordOrder;
        }


        public SerialPort SerialPort
        {
            get { return _serialPort; }
            set { _serialPort = value; }
        }

        public SensorData.eMbWordOrder WordOrder { get; set; }
        public IModbus Interface { get; set; }


        /// <summary>
        /// Connect to Sensor
        /// </summary>
        /// <param name="useDefaultSettings"> Set some default settings?</param>
        /// <param name="id"> the Modbus ID</param>
        public void Connect(bool useDefaultSettings, byte id = 1)
        {
            // Errors in this first block are swallowed. The device may still be on the baud rate
            // of an earlier connection and not answer at all.
            try
            {
                // Open connection.
                Interface.Connect();

                // Ignore timeout because it can timeout because it is still on baud of last connection.
                Interface.InitModbusMaster(1000, 1000, 0);

                // The word order is taken from the device before any multi-register value is
                // built.
                WordOrder = getMbWordOrderAct();
                if (useDefaultSettings)
                {
                    setFactoryMode();
                    resetDevice();
                }
            }
            catch
            {
                // ignored
            }

            if (useDefaultSettings)
            {
                ushort[] sid = { id };
                try
                {
                    // The pause gives the device time to come back after resetDevice before it is
                    // addressed again.
                    Thread.Sleep(400);
                    setConnectionMode(1);
                    // The master talks to unit 1 until the new id has been stored, and only then
                    // switches to id.
                    Interface.SetSlaveId(1);
                    Thread.Sleep(5);
                    WordOrder = getMbWordOrderAct();
                    Thread.Sleep(5);
                    setFactoryMode();
                    Thread.Sleep(5);
                    // Register 62002 receives the requested slave id, and it is written while
                    // factory mode is active. Exceptions in this block propagate to the caller.
                    Interface.WriteMultipleRegisters(62002, sid);
                    Interface.SetSlaveId(id);
                }
                catch
                {
                    throw;
                }
            }
        }

        public void Dispose()
        {
            try
            {
                // The serial port is closed before the interface is disposed. All errors during
                // disposal are ignored.
                if (_serialPort != null)
                {
                    if (_serialPort.IsOpen)
                        _serialPort.Close();
                    _serialPort.Dispose();
                }
                Interface.Dispose();
            }
            catch
            {
                // ignored
            }
        }

        #region Data convert

        [Obsolete("This method is deprecated. Use the ModbusStreamReader and ModbusStreamWriter instead.")]
        public float RdFloat(ushort[] dat, ref int index)
        {
            FLOAT_UNION _val = new FLOAT_UNION();

            if (WordOrder == SensorData.eMbWordOrder.CDAB)
            {
                _val.ushortVal0 = dat[index++];
                _val.ushortVal1 = dat[index++];
            }
            else
            {
                _val.ushortVal1 = dat[index++];
                _val.ushortVal0 = dat[index++];
            }

            return _val.floatVal;
        }

        [Obsolete("This method is deprecated. Use the ModbusStreamReader and ModbusStreamWriter instead.")]
        public void WrFloat(ref ushort[] buf, ref int index, float dat)
        {
            FLOAT_UNION _val = new FLOAT_UNION();

            _val.floatVal = dat;
            if (WordOrder == SensorData.eMbWordOrder.CDAB)
            {
                buf[index++] = _val.ushortVal0;
                buf[index++] = _val.ushortVal1;
            }
            else
            {
                buf[index++] = _val.ushortVal1;
                buf[index++] = _val.ushortVal0;
            }
        }

        [Obsolete("This method is deprecated. Use the ModbusStreamReader and ModbusStreamWriter instead.")]
        public uint RdU32(ushort[] dat, ref int index)
        {
            FLOAT_UNION _val = new FLOAT_UNION();

            if (WordOrder == SensorData.eMbWordOrder.CDAB)
            {
                _val.ushortVal0 = dat[index++];
                _val.ushortVal1 = dat[index++];
            }
            else
            {
                _val.ushortVal1 = dat[index++];
                _val.ushortVal0 = dat[index++];
            }

            return _val.dwordVal;
        }

        [Obsolete("This method is deprecated. Use the ModbusStreamReader and ModbusStreamWriter instead.")]
        public void WrU32(ref ushort[] buf, ref int index, uint dat)
        {
            FLOAT_UNION _val = new FLOAT_UNION();

            _val.dwordVal = dat;

            if (WordOrder == SensorData.eMbWordOrder.CDAB)
            {
                buf[index++] = _val.ushortVal0;
                buf[index++] = _val.ushortVal1;
            }
            else
            {
                buf[index++] = _val.ushortVal1;
                buf[index++] = _val.ushortVal0;
            }
        }

        [Obsolete("This method is deprecated. Use the ModbusStreamReader and ModbusStreamWriter instead.")]
        public ushort[] StringToRegister(string dat)
        {
            int i, n;
            bool _lenOdd = false;
            byte[] _buf;
            ushort[] _ret;

            // A terminating NUL is appended before packing, and bytes go high byte first into each
            // register. "AB" gives bytes 41 42 00, an odd count, so the result is {0x4142,
            // 0x0000}. An empty string gives {0x0000}.
            _buf = Encoding.UTF8.GetBytes(dat + '\0');
            n = _buf.Length >> 1;
            if (_buf.Length % 2 != 0)
            {
                n += 1;
                _lenOdd = true;
            }
            _ret = new ushort[n];

            for (i = 0; i < n - 1; i++)
            {
                _ret[i] = (ushort)((_buf[i << 1] << 8) | _buf[(i << 1) + 1]);
            }
            if (_lenOdd)
            {
                // With an odd byte count, the final register holds the last byte in its high half
                // and zero in its low half.
                _ret[i] = (ushort)(_buf[i << 1] << 8);
            }
            else
            {
                _ret[i] = (ushort)((_buf[i << 1] << 8) | (_buf[(i << 1) + 1]));
            }
            return (_ret);
        }

        [Obsolete("This method is deprecated. Use the ModbusStreamReader and ModbusStreamWriter instead.")]
        public string RegisterToString(ushort[] dat)
        {
            string res = "";
            var _lst = new List<byte>();
            foreach (ushort w in dat)
            {
                _lst.Add((byte)(w >> 8));
                _lst.Add((byte)(w));
            }
            // Each register gives its high byte first. A zero first byte yields an empty string.
            // Otherwise a NUL must appear somewhere, or IndexOf returns -1 and Substring throws.
            // An empty array throws on _lst[0].
            if (_lst[0] != 0)
            {
                res = Encoding.UTF8.GetString(_lst.ToArray());
                res = res.Substring(0, res.IndexOf("\0"));
            }
            return res;
        }

        [Obsolete("This method is deprecated. Use the ModbusStreamReader and ModbusStreamWriter instead.")]
        public ushort[] StringToMBData(string x)
        {
            int i;
            var x_byte = Encoding.UTF8.GetBytes(x);
            // No terminator is appended. With an even byte count the last register is a zero word,
            // so "AB" gives {0x4142, 0x0000}. With an odd count the last byte sits in the high
            // half, so "ABC" gives {0x4142, 0x4300}.
            var retVal = new ushort[(x_byte.Length >> 1) + 1];

            for (i = 0; i < retVal.Length - 1; i++)
            {
                retVal[i] = (ushort)((x_byte[i * 2] << 8) | x_byte[i * 2 + 1]);
            }
            if ((x_byte.Length & 1) == 1)
            {
                retVal[i] = (ushort)(x_byte[i * 2] << 8);
            }
            else
            {
                retVal[i] = 0;
            }
            return (retVal);
        }

        [Obsolete("This method is deprecated. Use the ModbusStreamReader and ModbusStreamWriter instead.")]
        public string MBDataToString(ushort[] x)
        {
            string sRet;
            var b = new byte[x.Length * 2];

            for (int i = 0; i < x.Length; i++)
            {
                b[i * 2] = (byte)(x[i] >> 8);
                b[i * 2 + 1] = (byte)(x[i]);
            }
            // The last byte is forced to zero so IndexOf always finds a terminator. As a result,
            // the final character of a completely filled buffer is always lost. An empty array
            // throws here.
            b[b.Length - 1] = 0;
            // Bytes are decoded as ASCII, so bytes above 0x7F do not come back as the characters
            // StringToMBData encoded in UTF-8.
            sRet = Encoding.ASCII.GetString(b, 0, b.Length);
            sRet = sRet.Substring(0, sRet.IndexOf("\0"));
            return sRet;
        }

        public static DateTime ToCSharpTime(ulong unixTime)
        {
            // The result has DateTimeKind.Unspecified, and the seconds count from midnight
            // 1970-01-01.
            return new DateTime(1970, 1, 1).AddSeconds(unixTime);
        }

        public static long ToUnixtime(DateTime date)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // The subtraction ignores the Kind of date. Convert.ToInt64 rounds fractional seconds
            // to the nearest even value. Dates before 1970 give negative numbers.
            return Convert.ToInt64((date - epoch).TotalSeconds);
        }

        public ulong VersionStringToUlong(string Version)
        {
            string[] str = Version.Split('.');
            var val = new ulong[2];

            // "1.5" becomes major 1 in the upper 16 bits and minor 5 in the lower 16 bits, giving
            // 0x00010005. At least two dot-separated parts are required, and later parts are
            // ignored. A non-numeric part throws.
            val[1] = Convert.ToUInt32(str[0]);
            val[0] = Convert.ToUInt32(str[1]);
            return val[0] | (val[1] << 16);
        }

        public string ToVersionString(ushort[] data)
        {
            // The minor value is always padded to two digits. In mirrored order the major value is
            // the second register, so {5, 1} gives "1.05".
            if (WordOrder == SensorData.eMbWordOrder.CDAB)
                return data[1].ToString() + "." + data[0].ToString("D2");
            else
                return data[0].ToString() + "." + data[1].ToString("D2");
        }

        public bool UshortToBool(ushort data)
        {
            return data != 0;
        }

        public ushort BoolToUshort(bool data)
        {
            return (ushort)((data) ? 1 : 0);
        }
        #endregion

        #region Values 

        //
        // Float
        //
        public float getFloat(ushort adr)
        {
            var sr = new ModbusStreamReader(Interface.ReadHoldingRegisters(adr, 2), WordOrder);
            return sr.ReadFloat();
        }

        public void setFloat(ushort adr, float val)
        {
            var sw = new ModbusStreamWriter(WordOrder);
            sw.Write(val);
            Interface.WriteMultipleRegisters(adr, sw.GetBuffer());
        }

        //
        // U32
        //
        public uint getU32(ushort adr)
        {
            var sr = new ModbusStreamReader(Interface.ReadHoldingRegisters(adr, 2), WordOrder);
            return sr.ReadU32();
        }

        public void setU32(ushort adr, uint val)
        {
            var sw = new ModbusStreamWriter(WordOrder);
            sw.Write(val);
            Interface.WriteMultipleRegisters(adr, sw.GetBuffer());
        }

        public ulong getUlong(ushort madr, ushort length)
        {
            ushort[] data;
            ulong retVal;

            data = Interface.ReadHoldingRegisters(madr, length);
            // The word order is not applied here: register 1 is always the high word. length must
            // be at least 2.
            retVal = ((ulong)data[1] << 16) | data[0];
            return retVal;
        }

        public void setU16(ushort adr, ushort val)
        {
            var sw = new ModbusStreamWriter(WordOrder);
            sw.Write(val);
            Interface.WriteMultipleRegisters(adr, sw.GetBuffer());
        }

        public ushort getU16(ushort adr)
        {
            var sr = new ModbusStreamReader(Interface.ReadHoldingRegisters(adr, 1), WordOrder);
            return sr.ReadU16();
        }

        public void writeSecureRegister(ushort adr, ulong value)
        {
            // The address is copied into both 16-bit halves, so address 16 gives 0x00100010. This
            // pattern, the constant and the value are XORed together to form the check half of the
            // write.
            var adr2 = (ulong)((adr << 16) + adr);

            // Do xor to mask the value
            var value2 = adr2 ^ 0xAA5555AA ^ value;
            // Four registers are always written: value low word, value high word, masked low word,
            // masked high word. Only bits 0..31 of value and value2 reach the device.
            var wr = new ModbusStreamWriter(WordOrder);
            wr.Write((ushort)(value & 0xFFFF));
            wr.Write((ushort)(value >> 16));
            wr.Write((ushort)(value2 & 0xFFFF));
            wr.Write((ushort)(value2 >> 16));
            Interface.WriteMultipleRegisters(adr, wr.GetBuffer());
        }

        public void setSecureFloat(ushort adr, float val)
        {
            // The float's raw IEEE bits are sent as the integer value, so 1.0f is written as
            // 0x3F800000.
            ulong PreValue = BitConverter.ToUInt32(BitConverter.GetBytes(val), 0);
            writeSecureRegister(adr, PreValue);
        }

        public void setSerial(string serial)
        {
            // Convert.ToInt32 throws on non-numeric or out-of-range text. The serial and other
            // production fields are written to the 60000 + 2*n production copy, not to the read
            // address.
            writeSecureRegister(MOD_ADR_SERIAL_PROD, (ulong)Convert.ToInt32(serial));
        }

        public string getSerial()
        {
            // D8 pads to eight digits, so 1234 becomes "00001234".
            return getU32(MOD_ADR_SERIAL).ToString("D8");
        }

        public void setPCBSerial(string serial)
        {
            writeSecureRegister(MOD_ADR_PCBSERIAL, (ulong)Convert.ToInt32(serial));
        }

        public string getPCBSerial()
        {
            uint val;

            try
            {
                // Any read failure yields "00000000" instead of an exception.
                val = getU32(MOD_ADR_PCBSERIAL);
            }
            catch
            {
                val = 0;
            }
            return val.ToString("D8");
        }

        public void setHwVersion(string version)
        {
            writeSecureRegister(MOD_ADR_HW_VERSION_PROD, VersionStringToUlong(version));
        }

        public string getHwVersion()
        {
            var regDat = Interface.ReadHoldingRegisters(MOD_ADR_HW_VERSION, 2);
            return ToVersionString(regDat);
        }

        public string getSwVersion()
        {
            var regDat = Interface.ReadHoldingRegisters(MOD_ADR_SW_VERSION, 2);
            return ToVersionString(regDat);
        }

        public void setProductionDate(DateTime date)
        {
            writeSecureRegister(MOD_ADR_PRODUCTION_DATE_PROD, (ulong)ToUnixtime(date));
        }

        public DateTime getProductionDate()
        {
            return ToCSharpTime(getU32(MOD_ADR_PRODUCTION_DATE));
        }

        public void setProductionCode(string prodCode)
        {
            writeSecureRegister(MOD_ADR_PRODUCTION_CODE_PROD, (ulong)Convert.ToInt32(prodCode));
        }

        public uint getProductionCode()
        {
            return getU32(MOD_ADR_PRODUCTION_CODE);
        }

        public string getPartNum()
        {
            return getU32(MOD_ADR_PART_NUM).ToString("D8");
        }

        public void setPartNum(string pnum)
        {
            writeSecureRegister(MOD_ADR_PART_NUM_PROD, (ulong)Convert.ToInt32(pnum));
        }

        public void setCalDate(DateTime date)
        {
            writeSecureRegister(MOD_ADR_CAL_DATE_PROD, (ulong)ToUnixtime(date));
        }

        public DateTime getCalDate()
        {
            return ToCSharpTime(getU32(MOD_ADR_CAL_DATE));
        }

        public void setNextCalDate(DateTime date)
        {
            setU32(MOD_ADR_NEXTCAL_DATE, (uint)ToUnixtime(date));
        }

        public DateTime getNextCalDate()
        {
            return ToCSharpTime(getU32(MOD_ADR_NEXTCAL_DATE));
        }

        public uint getOption()
        {
            // The upper 16 bits are cleared from the option value.
            return (getU32(MOD_ADR_OPTIONBOARD) & 0xFFFF);
        }

        /// <summary>
        /// Set the connection mode
        /// </summary>
        /// <param name="address">the unitID</param>
        public void setConnectionMode(byte address)
        {
            // The custom message uses function code 0x64 and starting register 0xFFFC, carrying
            // the ASCII text as its data.
            const ushort REGCONSTART = 0xFFFC; // [65532]

            var byte_dat = Encoding.ASCII.GetBytes("QualaNo");

            var msg = new ModbusCustomMessage(0x64, address, REGCONSTART, new NModbus.Data.RegisterCollection(byte_dat));
            // For some reason this is not accepted.
            try
            {
                Interface.ExecuteCustomMessage<ModbusCustomMessage>(msg);
            }
            catch (NotImplementedException)
            {
                // Only NotImplementedException is swallowed. Any other error propagates.
                ;
            }
        }

        /// <summary>
        /// Reset the device
        /// </summary>
        public void resetDevice()
        {
            ulong DummyData;  // Needed for call of secureWrite

            DummyData = 0; // Needed for call of secureWrite

            // default value for read timeout: 1000
            int oldTimeout = Interface.GetReadTimeout();
            // The timeout is short because the device resets and may never answer the write. A
            // timeout or InvalidOperationException is treated as done, and any other exception
            // propagates.
            Interface.SetReadTimeout(100);

            try
            {
                writeSecureRegister(MOD_ADR_RESET_DEV, DummyData);         // reset device
            }
            catch (InvalidOperationException)
            {
                // do nothing
                return;
            }
            catch (TimeoutException)
            {
                // do nothing
                return;
            }
            finally
            {
                // restore read timeout
                Interface.SetReadTimeout(oldTimeout);
            }
        }

        public void ResetToFactorySettings()
        {
            // SERIAL_NUMBER [32-bit]     - Device serial number
            uint SerialNumber = getU32(MOD_ADR_SERIAL);

            // default value for read timeout: 1000
            int oldTimeout = Interface.GetReadTimeout();
            Interface.SetReadTimeout(100);

            try
            {
                // Reset to factory settings
                setU32(MOD_ADR_RESET_FACTORY, SerialNumber);
            }
            catch (InvalidOperationException)
            {
                // do nothing
                return;
            }
            catch (TimeoutException)
            {
                // do nothing
                return;
            }
            finally
            {
                // restore read timeout
                Interface.SetReadTimeout(oldTimeout);
            }
        }

        /// <summary>
        /// Set Device into the factory mode (Erase EEPROM)
        /// </summary>
        public void setFactoryMode()
        {
            var serial = getU32(MOD_ADR_SERIAL);
            // Factory mode is entered by writing the device serial. quitFactoryMode writes its
            // bitwise complement to the same register.
            writeSecureRegister(MOD_ADR_FACTORY, serial);
        }

        /// <summary>
        /// Quit the factory mode
        /// </summary>
        public void quitFactoryMode()
        {
            ulong serial = getU32(MOD_ADR_SERIAL);
            // Only the low 32 bits of the complement are sent, so serial 1 is written as
            // 0xFFFFFFFE.
            serial = ~serial;
            writeSecureRegister(MOD_ADR_FACTORY, serial);
        }

        /// <summary>
        /// Quit the factory mode
        /// </summary>
        public void quitFactoryMode(string serial)
        {
            getSerial();
            // The given text is complemented, not the serial read from the device. Convert.ToInt32
            // throws on invalid text.
            var val = (ulong)Convert.ToInt32(serial);
            val = ~val;
            writeSecureRegister(MOD_ADR_FACTORY, val);
        }

        /// <summary>
        /// Delete the content of the EEPROM
        /// - Sensor has to reset before writing to EEPROM works again
        /// </summary>
        public void ClearEeprom()
        {
            // SERIAL_NUMBER [32-bit]     - Device serial number
            var val = getU32(MOD_ADR_SERIAL);

            // set sensor factory reset mode
            writeSecureRegister(MOD_ADR_FACTORY, val);

            // default value for read timeout: 1000
            int oldTimeout = Interface.GetReadTimeout();
            Interface.SetReadTimeout(100);

            // clear eeprom
            try
            {
                writeSecureRegister(MOD_ADR_CLEAR_EEPROM, val);
            }
            catch (InvalidOperationException)
            {
                // do nothing
                return;
            }
            catch (TimeoutException)
            {
                // do nothing
                return;
            }
            finally
            {
                // restore read timeout
                Interface.SetReadTimeout(oldTimeout);
            }
        }

        /// <summary>
        /// Get the word order actually used.
        /// </summary>
        /// <returns>the word order actually used</returns>
        public SensorData.eMbWordOrder getMbWordOrderAct()
        {
            var WordOrderAct = SensorData.eMbWordOrder.CDAB;  // DEFAULTMODBUSWORDORDER

            var regDat = Interface.ReadHoldingRegisters(MOD_ADR_MODBUS_MBWORDSWAPACT, 1);

            // Any value other than the two known orders falls back to mirrored, so an unreadable
            // register never yields an undefined enum.
            if ((regDat[0] == (ushort)SensorData.eMbWordOrder.ABCD) || (regDat[0] == (ushort)SensorData.eMbWordOrder.CDAB))
                WordOrderAct = (SensorData.eMbWordOrder)regDat[0];
            return WordOrderAct;
        }

        public SensorData.eMbWordOrder getMbWordOrder()
        {
            var _ret = SensorData.eMbWordOrder.CDAB;

            var _data = Interface.ReadHoldingRegisters(MOD_ADR_MODBUS_WORDORDER, 1);
            if ((_data[0] == (ushort)(SensorData.eMbWordOrder.ABCD)) || (_data[0] == (ushort)(SensorData.eMbWordOrder.CDAB)))
                _ret = (SensorData.eMbWordOrder)_data[0];
            return _ret;
        }

        /// <summary>
        /// Get the Signature from BL-Code
        /// </summary>
        /// <returns></returns>
        public uint GetCodeSignature()
        {
            return getU32(MOD_ADR_CODESIGNATURE);
        }

        /// <summary>
        /// Get the Signature from App-Code
        /// </summary>
        /// <returns></returns>
        public uint GetCodeSignatureApp()
        {
            return getU32(MOD_ADR_CODESIG_APP);
        }

        /// <summary>
        /// Call this method to update the WordOrder
        /// </summary>
        public void UpdateActualWordOrder()
        {
            WordOrder = getMbWordOrderAct();
        }

        public void EraseFlash(uint adr, uint val)
        {
            var sw = new ModbusStreamWriter(WordOrder);
            // Both address and length are 32-bit values laid out in the current WordOrder. Erase
            // and write therefore depend on WordOrder matching the device.
            sw.Write(adr);
            sw.Write(val);
            Interface.WriteMultipleRegisters(MOD_ADR_ERASE_FLASH, sw.GetBuffer());
        }

        public void EraseExtFlash(uint adr, uint val)
        {
            var sw = new ModbusStreamWriter(WordOrder);
            sw.Write(adr);
            sw.Write(val);
            Interface.WriteMultipleRegisters(MOD_ADR_ERASEExtFLASH, sw.GetBuffer());
        }

        public void WriteExtFlash(uint adr, ushort[] val)
        {
            var sw = new ModbusStreamWriter(WordOrder);
            // The target address comes first in two registers, followed by the data. The whole
            // request must fit in a single multi-register write.
            sw.Write(adr);
            sw.Write(val);
            Interface.WriteMultipleRegisters(MOD_ADR_WriteExtFLASH, sw.GetBuffer());
        }

        public void WriteFlash(uint adr, ushort[] val)
        {
            var sw = new ModbusStreamWriter(WordOrder);
            sw.Write(adr);
            sw.Write(val);
            Interface.WriteMultipleRegisters(MOD_ADR_Write_FLASH, sw.GetBuffer());
        }

        private ushort getAnalogChannelAddress(ushort adr, SensorData.eAnalogChannel ch)
        {
            switch (ch)
            {
                case SensorData.eAnalogChannel.Ch1:
                    // Channel 2 registers lie 100 above channel 1. The Ch2 low/high calibration
                    // constants do not follow this offset and are addressed directly.
                    return adr;

                case SensorData.eAnalogChannel.Ch2:
                    // For example, MOD_ADR_AnalogSetCalVal 62108 becomes 62208 for channel 2.
                    return (ushort)(adr + 100);

                default:
                    throw new ArgumentOutOfRangeException("ch");
            }
        }

        /// <summary>
        /// Set analog state
        /// </summary>
        /// <param name="stat">Values:
        ///   ANLG_MEASURE       (0)
        ///   ANLG_CAL_40_ZERO   (1)
        ///   ANLG_CAL_200       (2)
        /// </param>
        public void AnalogCalSet(SensorData.AnalogCalState stat)
        {
            // AnalogCalState is passed as its numeric value: 0 measure, 1 calibrate low, 2
            // calibrate high.
            writeSecureRegister(MOD_ADR_AnalogState, (ulong)stat);
        }

        public float AnalogCalValLowGet(SensorData.eAnalogChannel ch)
        {
            switch (ch)
            {
                case SensorData.eAnalogChannel.Ch1:
                    return getFloat(MOD_ADR_AnalogCalLowVal);

                case SensorData.eAnalogChannel.Ch2:
                    return getFloat(MOD_ADR_AnalogCalLowValCh2);

                default:
                    throw new ArgumentOutOfRangeException("ch");
            }
        }

        public bool IsAnalogCalibrationNew()
        {
            // Get Low Val to check FactoryNew state
            uint dat = getU32(MOD_ADR_AnalogCalLowVal);
            // The raw 32-bit pattern is compared, not a float. All zeros or 0x0000FFFF count as
            // factory new.
            return (dat == 0x00000000 | dat == 0x0000FFFF);    // If its new, calibration has to be done
        }

        public float AnalogCalValHighGet(SensorData.eAnalogChannel ch)
        {
            switch (ch)
            {
                case SensorData.eAnalogChannel.Ch1:
                    return getFloat(MOD_ADR_AnalogCalHighVal);

                case SensorData.eAnalogChannel.Ch2:
                    return getFloat(MOD_ADR_AnalogCalHighValCh2);

                default:
                    throw new ArgumentOutOfRangeException("ch");
            }
        }

        public void AnalogCalValLowSet(SensorData.eAnalogChannel ch, float current)
        {
            switch (ch)
            {
                case SensorData.eAnalogChannel.Ch1:
                    setSecureFloat(MOD_ADR_AnalogCalLowVal, current);
                    break;

                case SensorData.eAnalogChannel.Ch2:
                    setSecureFloat(MOD_ADR_AnalogCalLowValCh2, current);
                    break;

                default:
                    throw new ArgumentOutOfRangeException("ch");
            }
        }

        public void AnalogCalValHighSet(SensorData.eAnalogChannel ch, float current)
        {
            switch (ch)
            {
                case SensorData.eAnalogChannel.Ch1:
                    setSecureFloat(MOD_ADR_AnalogCalHighVal, current);
                    break;

                case SensorData.eAnalogChannel.Ch2:
                    setSecureFloat(MOD_ADR_AnalogCalHighValCh2, current);
                    break;

                default:
                    throw new ArgumentOutOfRangeException("ch");
            }
        }

        public void AnalogTest(float current)
        {
            setSecureFloat(MOD_ADR_AnalogCurrentTest, current);
        }

        public void AnalogMbTimeout(ushort time)
        {
            try
            {
                // Errors from this write are ignored.
                writeSecureRegister(MOD_ADR_MB_TIMEOUT, time);
            }
            catch
            {
                // ignored
            }
        }

        public void SetAnalogCalCurrent(SensorData.eAnalogChannel ch, float current)
        {
            setFloat(getAnalogChannelAddress(MOD_ADR_AnalogCalibration, ch), current);
        }

        public void SetAnalogTestCurrent(SensorData.eAnalogChannel ch, float current)
        {
            setFloat(getAnalogChannelAddress(MOD_ADR_AnalogTest, ch), current);
        }

        public void QuitAnalog(SensorData.eAnalogChannel ch)
        {
            // Writing zero to the channel's quit register is how the analog test or calibration is
            // ended.
            setU32(getAnalogChannelAddress(MOD_ADR_AnalogQuit, ch), 0);
        }

        /// <summary>
        /// Set Calibration Values for 4-20mA Output
        /// </summary>
        /// <param name="ch">the analog channel</param>
        /// <param name="set"> Analog Calibration Data Set
        ///  - mA @ Current_0 == 4mA
        ///  - Current @ Current_0 == 4mA (Current Value read to the specific mA value) 
        ///  - mA @ Current_1 == 20mA
        ///  - Current @ Current_1 == 20mA (Current Value read to the specific mA value) 
        /// </param>
        public void SetAnalogCalVal(SensorData.eAnalogChannel ch, SensorData.Analog4_20Calibration set)
        {
            // Four floats in eight registers: set low, measured low, set high, measured high.
            // GetAnalogCalVal reads them back in the same order.
            var writer = new ModbusStreamWriter(WordOrder);
            writer.Write(set.CurrentLow);
            writer.Write(set.CurrentLowIs);
            writer.Write(set.CurrentHigh);
            writer.Write(set.CurrentHighIs);
            Interface.WriteMultipleRegisters(getAnalogChannelAddress(MOD_ADR_AnalogSetCalVal, ch), writer.GetBuffer());
        }

        public SensorData.Analog4_20Calibration GetAnalogCalVal(SensorData.eAnalogChannel ch)
        {
            var data = Interface.ReadHoldingRegisters(getAnalogChannelAddress(MOD_ADR_AnalogSetCalVal, ch), 8);
            var reader = new ModbusStreamReader(data, WordOrder);

            return new SensorData.Analog4_20Calibration(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());
        }

        public void setAnaSettings(SensorData.eAnalogChannel ch, SensorData.AnaSetDat data)
        {

            var sw = new ModbusStreamWriter(WordOrder);
            // Layout: index, error index (one register each), then the low and high scale floats,
            // six registers in all.
            sw.Write((ushort)data.Index);
            sw.Write((ushort)data.ErrorIndex);
            sw.Write((data.ScaleLow));
            sw.Write((data.ScaleHigh));
            Interface.WriteMultipleRegisters(getAnalogChannelAddress(MOD_ADR_ANA_SET, ch), sw.GetBuffer());
        }

        public SensorData.AnaSetDat getAnaSettings(SensorData.eAnalogChannel ch)
        {
            var registers = Interface.ReadHoldingRegisters(getAnalogChannelAddress(MOD_ADR_ANA_SET, ch), 6);
            var sr = new ModbusStreamReader(registers, WordOrder);
            // Both indices are masked to their low four bits, giving 0..15.
            return new SensorData.AnaSetDat { Index = sr.ReadU16() & 0x000F, ErrorIndex = sr.ReadU16() & 0x000F, ScaleLow = sr.ReadFloat(), ScaleHigh = sr.ReadFloat() };
        }

        /// <summary>
        /// Get DHCP settings for the ethernet connection
        /// </summary>
        /// <returns>DHCP enabled (true), disabled (false)</returns>
        public bool GetEthernetDHCP()
        {
            // Any non-zero 32-bit pattern counts as enabled.
            return getU32(MOD_ADR_ETH_DHCP) != 0;
        }

        /// <summary>
        /// Set DHCP settings for the ethernet connection
        /// </summary>
        /// <param name="dhcp">false (disabled), true (enabled)</param>
        public void SetEthernetDHCP(bool dhcp)
        {
            setU32(MOD_ADR_ETH_DHCP, (uint)(dhcp ? 1 : 0));
        }

        /// <summary>
        /// It converts the format of the Mac address to NetworkInformation.PhysicalAddress
        /// </summary>
        /// <returns>the MAC address</returns>
        public PhysicalAddress GetMacAddress()
        {
            ulong mac64 = GetMac64(GetMac());
            return MacU64ToPhysicalAddress(mac64);
        }

        /// <summary>
        /// It converts the format of the Mac address to the Long format
        /// </summary>
        /// <returns>the MAC address</returns>
        public long GetMacLong()
        {
            return (long)GetMac64(GetMac());
        }

        /// <summary>
        /// It converts 64-bit value to PhysicalAddress
        /// </summary>
        /// <param name="mac">64-bit MAC address</param>
        /// <returns>the MAC address in PhysicalAddress</returns>
        protected PhysicalAddress MacU64ToPhysicalAddress(ulong mac)
        {
            // BitConverter gives the least significant byte first here. Keeping six bytes and
            // reversing them puts the first MAC byte first, so 0x001122334455 becomes
            // 00-11-22-33-44-55.
            var L64Bit = BitConverter.GetBytes(mac);
            var L48Bit = new byte[6];
            Array.Copy(L64Bit, L48Bit, 6);
            Array.Reverse(L48Bit, 0, L48Bit.Length);
            return new PhysicalAddress(L48Bit);
        }

        /// <summary>
        /// Set MAC address of the ethernet connection
        /// </summary>
        /// <param name="mac">MAC address in PhysicalAddress</param>
        public void SetMacAddress(PhysicalAddress mac)
        {
            var MACLow = mac.GetAddressBytes();
            // This is the inverse of MacU64ToPhysicalAddress. Reversing the bytes and padding to
            // eight gives 0x001122334455 for 00-11-22-33-44-55. The copy of exactly six bytes
            // means a 6-byte address is required.
            Array.Reverse(MACLow, 0, MACLow.Length);
            var ArrBytes = new byte[MACLow.Length + 2];
            Array.Copy(MACLow, ArrBytes, 6);
            ulong L64Bit = BitConverter.ToUInt64(ArrBytes, 0);

            var MacHL = new uint[2];

            // Part 0 takes the top 32 of the 48 bits (0x00112233). The shift left cut to uint
            // leaves the last two bytes in the upper half of part 1 (0x44550000). This matches
            // what GetMac64 expects on read.
            MacHL[0] = (uint)(L64Bit >> 16);
            MacHL[1] = (uint)(L64Bit << 16);

            // Part 1 is written before part 0, the same order SetMac uses.
            writeSecureRegister(MOD_ADR_ETH_Mac_1_wr, MacHL[1]);
            writeSecureRegister(MOD_ADR_ETH_Mac_0_wr, MacHL[0]);
        }

        /// <summary>
        /// Get MAC address
        /// </summary>
        /// <returns>the part 0 and 1 of mac</returns>
        private uint[] GetMac()
        {
            return new uint[2] { getU32(MOD_ADR_ETH_Mac_0), getU32(MOD_ADR_ETH_Mac_1) };
        }

        /// <summary>
        /// It converts two 32-bit values to the 64-bit value
        /// </summary>
        /// <param name="mac">the MAC address in two parts</param>
        /// <returns>the 64-bit value</returns>
        private ulong GetMac64(uint[] mac)
        {
            // Joins the two 32-bit MAC parts into a 48-bit value: all of part 0, plus the upper
            // half of part 1. For example, 0x00112233 and 0x44550000 give 0x001122334455. The
            // lower half of part 1 is dropped.
            return (((ulong)mac[0]) << 16) + ((ulong)mac[1] >> 16);
        }

        /// <summary>
        /// Set the MAC address
        /// </summary>
        /// <param name="mac">mac address in two parts</param>
        public void SetMac(uint[] mac)
        {
            writeSecureRegister(MOD_ADR_ETH_Mac_1_wr, mac[1]);
            writeSecureRegister(MOD_ADR_ETH_Mac_0_wr, mac[0]);
        }

        /// <summary>
        /// It converts from IP address to uint
        /// </summary>
        /// <param name="ip">the IP address</param>
        /// <returns>the 32-bit ip</returns>
        private uint IpAddressToUInt32(IPAddress ip)
        {
            return BitConverter.ToUInt32(ip.GetAddressBytes(), 0);
        }

        /// <summary>
        /// Get the IP address settings
        /// </summary>
        /// <returns>the IP address</returns>
        public IPAddress GetIpAddress()
        {
            return new IPAddress(getU32(MOD_ADR_ETH_IP));
        }

        /// <summary>
        /// Get the actual IP address settings
        /// </summary>
        /// <returns>the actual IP address</returns>
        public IPAddress GetIpAddressActual()
        {
            return new IPAddress(getU32(MOD_ADR_ETH_IP_ACTUAL));
        }

        /// <summary>
        /// Set the IP address
        /// </summary>
        /// <param name="ip">the IP address</param>
        public void SetIpAddress(IPAddress ip)
        {
            setU32(MOD_ADR_ETH_IP, IpAddressToUInt32(ip));
        }

        /// <summary>
        /// Get the subnet mask address settings
        /// </summary>
        /// <returns>the subnet mask</returns>
        public IPAddress GetMask()
        {
            return new IPAddress(getU32(MOD_ADR_ETH_Mask));
        }

        /// <summary>
        /// Set the subnet mask
        /// </summary>
        /// <param name="mask">the subnet mask</param>
        public void SetMask(IPAddress mask)
        {
            setU32(MOD_ADR_ETH_Mask, IpAddressToUInt32(mask));
        }

        /// <summary>
        /// Get the Gateway settings
        /// </summary>
        /// <returns>the gateway address</returns>
        public IPAddress GetGateway()
        {
            return new IPAddress(getU32(MOD_ADR_ETH_Gateway));
        }

        /// <summary>
        /// Set the gateway
        /// </summary>
        /// <param name="gateway">the gateway ip address</param>
        public void SetGateway(IPAddress gateway)
        {
            setU32(MOD_ADR_ETH_Gateway, IpAddressToUInt32(gateway));
        }

        /// <summary>
        /// Get the DNS settings
        /// </summary>
        /// <returns>the dns address</returns>
        public IPAddress GetDns()
        {
            return new IPAddress(getU32(MOD_ADR_ETH_Dns));
        }

        /// <summary>
        /// Set the DNS
        /// </summary>
        /// <param name="dns">the dns ip address</param>
        public void SetDns(IPAddress dns)
        {
            setU32(MOD_ADR_ETH_Dns, IpAddressToUInt32(dns));
        }

        /// <summary>
        /// Get the hostname settings
        /// </summary>
        /// <returns>the hostname</returns>
        public string GetHostName()
        {
            var sr = new ModbusStreamReader(Interface.ReadHoldingRegisters(MOD_ADR_ETH_HostName, 8), WordOrder);
            // Eight registers of text are read, and the same size is written by SetHostName.
            return sr.ReadString(8);
        }

        /// <summary>
        /// Set the hostname
        /// </summary>
        /// <param name="hostName">the hostname</param>
        public void SetHostName(string hostName)
        {
            var sw = new ModbusStreamWriter(WordOrder);
            sw.Write(hostName, 8);
            Interface.WriteMultipleRegisters(MOD_ADR_ETH_HostName, sw.GetBuffer());
        }

        /// <summary>
        /// Get the IP settings
        /// </summary>
        /// <returns>the IP settings</returns>
        public IpSettings GetIpSettings()
        {
            var data = Interface.ReadHoldingRegisters(MOD_ADR_ETH_DHCP, 14);
            return ReadIpSettings(data);
        }

        /// <summary>
        /// Get the actual IP settings
        /// </summary>
        /// <returns>the actual IP settings</returns>
        public IpSettings GetIpSettingsActual()
        {
            var data = Interface.ReadHoldingRegisters(MOD_ADR_ACTUAL_IP_SETTINGS, 14);
            return ReadIpSettings(data);
        }

        /// <summary>
        /// Read IPSettings from register list
        /// </summary>
        /// <param name="settings">Register list</param>
        /// <returns>IPSettings</returns>
        private IpSettings ReadIpSettings(ushort[] settings)
        {
            var sr = new ModbusStreamReader(settings, WordOrder);
            // Object initializers run in written order, so the reads follow the register layout.
            // That layout is DHCP float, MAC part 0, MAC part 1, IP, mask, gateway, DNS: seven
            // 2-register values in 14 registers.
            return new IpSettings
            {
                Dhcp = !((sr.ReadFloat() == 0.0f)),
                MacAddress = MacU64ToPhysicalAddress(GetMac64(new[] { sr.ReadU32(), sr.ReadU32() })),
                IpAddress = new IPAddress(sr.ReadU32()),
                SubnetMask = new IPAddress(sr.ReadU32()),
                StdGateway = new IPAddress(sr.ReadU32()),
                DnsServer = new IPAddress(sr.ReadU32()),
            };
        }

        /// <summary>
        /// Set IPSettings
        /// </summary>
        /// <param name="set">IPSettings</param>
        public void SetIpSettings(IpSettings set)
        {
            var sw = new ModbusStreamWriter(WordOrder);
            // DHCP is written here as the integer 1 or 0, while ReadIpSettings reads that slot as
            // a float. The two MAC slots are written as zeros. All seven values together fill 14
            // registers starting at MOD_ADR_ETH_DHCP.
            sw.Write((uint)(set.Dhcp ? 1 : 0));
            sw.Write(0u);
            sw.Write(0u);
            sw.Write(IpAddressToUInt32(set.IpAddress));
            sw.Write(IpAddressToUInt32(set.SubnetMask));
            sw.Write(IpAddressToUInt32(set.StdGateway));
            sw.Write(IpAddressToUInt32(set.DnsServer));
            Interface.WriteMultipleRegisters(MOD_ADR_ETH_DHCP, sw.GetBuffer());
        }

        public SensorData.ModbusTcpSettings GetModbusTcpSettings()
        {
            // Eight registers hold four 32-bit values: unit id, port, word order and socket
            // timeout.
            var sr = new ModbusStreamReader(Interface.ReadHoldingRegisters(MOD_ADR_ETH_MBTCPUI, 8), WordOrder);
            return new SensorData.ModbusTcpSettings
            {
                Id = sr.ReadU32(),
                Port = sr.ReadU32(),
                WordOrder = (SensorData.eMbWordOrder)(sr.ReadU32() & 0xFFFF),
                SocketTimeout = sr.ReadU32(),
            };
        }

        public void SetModbusTcpSettings(SensorData.ModbusTcpSettings set)
        {
            var sw = new ModbusStreamWriter(WordOrder);
            sw.Write(set.Id);
            sw.Write(set.Port);
            // The word order is the third value; GetModbusTcpSettings keeps its low 16 bits.
            sw.Write((uint)set.WordOrder);
            sw.Write(set.SocketTimeout);
            Interface.WriteMultipleRegisters(MOD_ADR_ETH_MBTCPUI, sw.GetBuffer());
        }

        public void ReloadIpSettings(bool reset)
        {
            // Reset writes 0xFFFF and store-only writes 0x00FF, both passed through WordOrder.
            setU16(MOD_ADR_ETH_STORE, (reset) ? (ushort)0xFFFF : (ushort)0x00FF);
        }

        public void ApplyIpSettingsAfterReset()
        {
            var sr = new ushort[] { 0xFF00 };

            // 0xFF00 is written as a raw register without word-order handling.
            Interface.WriteMultipleRegisters(MOD_ADR_ETH_STORE, sr);
        }

        public uint GetMBTCPUI()
        {
            return getU32(MOD_ADR_ETH_MBTCPUI);
        }

        public void SetMBTCPUI(uint UI)
        {
            setU32(MOD_ADR_ETH_MBTCPUI, UI);
        }

        public uint GetMBTCPPort()
        {
            return getU32(MOD_ADR_ETH_MBTCPPort);
        }

        public void SetMBTCPPort(uint port)
        {
            setU32(MOD_ADR_ETH_MBTCPPort, port);
        }

        public ushort GetMBTCWordOrder()
        {
            return getU16(MOD_ADR_ETH_MBTCORDER);
        }

        public void SetMBTWordOrder(ushort WordOrder)
        {
            var sr = new ushort[] { WordOrder };
            Interface.WriteMultipleRegisters(MOD_ADR_ETH_MBTCORDER, sr);
        }

        public uint GetMBTC_SocketTimeout()
        {
            return getU32(MOD_ADR_ETH_MBTCPTIMEOUT);
        }

        public void SetMBTC_SocketTimeout(uint socketTimeout)
        {
            setU32(MOD_ADR_ETH_MBTCPTIMEOUT, socketTimeout);
        }

        /// <summary>
        /// Set the settings for RS485 serial port
        /// </summary>
        /// <param name="set">SerialSetting</param>
        public void setRs485(SensorData.Rs485Setting set)
        {
            var sw = new ModbusStreamWriter(WordOrder);
            sw.Write((ushort)set.ID);
            sw.Write((ushort)set.Baud);
            sw.Write((ushort)set.Par);
            sw.Write((ushort)set.Stop);
            sw.Write(set.WordOrder);
            // Enable is written as 0xFF or 0x00. getRs485 tests only the low byte.
            sw.Write((ushort)(set.Enable ? (byte)0xFF : (byte)0x00));

            Interface.WriteMultipleRegisters(MOD_ADR_MODBUS_SETTING, sw.GetBuffer());
        }

        /// <summary>
        /// Get the settings for RS485 serial port
        /// </summary>
        /// <returns>read SerialSetting</returns>
        public SensorData.Rs485Setting getRs485()
        {
            var sr = new ModbusStreamReader(Interface.ReadHoldingRegisters(MOD_ADR_MODBUS_SETTING, 6), WordOrder);
            return new SensorData.Rs485Setting
            {
                ID = (byte)sr.ReadU16(),
                Baud = (byte)(sr.ReadU16() & 7),
                Par = (byte)(sr.ReadU16() & 3),
                Stop = (byte)(sr.ReadU16() & 1),
                WordOrder = sr.ReadU16(),
                Enable = (sr.ReadU16() & 0x00FF) != 0,
            };
        }

        /// <summary>
        /// Get the display settings
        /// </summary>
        /// <returns>The display settings</returns>
        public SensorData.DisplaySet GetDispSet()
        {
            var sr = new ModbusStreamReader(Interface.ReadHoldingRegisters(MOD_ADR_DISPSET, 4), WordOrder);
            return new SensorData.DisplaySet
            {
                Rotate = sr.ReadU16() != 0,
                BlValue = sr.ReadU16(),
                DimEnable = sr.ReadU16() != 0,
                DimTimeout = sr.ReadU16(),
            };
        }

        /// <summary>
        /// Set the settings for display
        /// </summary>
        /// <param name="dat">the display settings</param>
        public void SetDispSet(SensorData.DisplaySet dat)
        {
            var sw = new ModbusStreamWriter(WordOrder);
            // Four single registers: rotate flag, backlight value, dim flag and dim timeout.
            sw.Write((ushort)(dat.Rotate ? 1 : 0));
            sw.Write(dat.BlValue);
            sw.Write((ushort)(dat.DimEnable ? 1 : 0));
            sw.Write(dat.DimTimeout);

            Interface.WriteMultipleRegisters(MOD_ADR_DISPSET, sw.GetBuffer());
        }

        /// <summary>
        /// Set the language of the display
        /// </summary>
        /// <param name="value">Language (French=0, English=1, German=2, Español=3, Chinese=4)</param>
        public void setLanguage(uint value)
        {
            // Only the low 16 bits of value are sent.
            var sr = new ushort[] { (ushort)value };

            Interface.WriteMultipleRegisters(MOD_ADR_LANGUAGE, sr);
        }

        /// <summary>
        /// Read's back the settings of the touch
        /// </summary>
        /// <returns> 0x00    (Touch was not pressed)<br/>
        ///           0x01    (Touch was pressed once)<br/>
        ///           0x02    (Touch was pressed longer) 
        /// </returns>
        public uint getTouch()
        {
            return getU16(MOD_ADR_Touch);
        }

        /// <summary>
        /// Write's to Display Test View
        /// </summary>
        /// <param name="stat"> 0x00    (Factory touch test view disable)
        ///                     0x01    (Factory touch test view enable)
        /// </param>
        public void SetDispTestView(bool stat)
        {
            // The display test register takes 1 to show the factory touch test view and 0 to leave
            // it.
            setU16(MOD_ADR_DISP_TEST, (ushort)(stat ? 1 : 0));
        }

        private ushort getAlarmChannelAddress(ushort adr, eAlarmChannel ch)
        {
            switch (ch)
            {
                case eAlarmChannel.Ch1:
                    return adr;

                case eAlarmChannel.Ch2:
                    return (ushort)(adr + 100);

                default:
                    throw new ArgumentOutOfRangeException("ch");
            }
        }

        /// <summary>
        /// Read's back the alarm settings
        /// </summary>
        /// <param name="ch">Alarm channel you want to read</param>
        /// <returns> 0x00 OFF        (Alarm is OFF)<br/>
        ///           0x01 ON         (Alarm is ON)<br/>
        ///                <br/>
        ///           Measuring value (Channel Can, Alarm select dependend)
        ///                           Index value of the measuring value from value list<br/>
        ///           <br/>
        ///           Alarmsetting (mg/m³)<br/>
        ///                           Value of the desired alarmsetting<br/>
        ///           <br/>
        ///           Hysterese   (mg/m³)<br/>
        ///                           Value of the alarmsetting hysteresis<br/>
        ///                           Standard values:<br/>
        ///                           1,0    (mg/m³) for <ul><li>PM  (1.000-100.000 mg/m³)</li>
        ///                           <li>Dust (1.000-100.000 mg/m³)</li>
        ///                           <li>Dust5(0.500-10.000 mg/m³)    </li></ul><br/>
        ///                           1,0    Vol% for O2<br/>
        ///                           100    (ppm) for<ul><li>(SO2  (1-5000000 ppm)</li>
        ///                           <li>SO2L (1-100000 ppm)  </li>
        ///                           <li>CO   (1-10000 ppm)</li>
        ///                           <li>NO     (1-100000 ppm)</li>
        ///                           <li>NO2   (1-10000 ppm)</li>
        ///                           <li>NOx    (1-100000 ppm)</li>
        ///                           <li>H2S   (1-1000 ppm)</li>
        ///                           <li>NH3    (1-10000 ppm )</li>
        ///                           <li>O2V   (1.0-25.0 %Vol.)</li>
        ///                           <li>CxHy(Methan) (0-100)</li></ul><br/>
        ///                           1 (mg/m³)<ul><li>VOCM  (1.0-10000.0 mg/m³) </li>
        ///                           <li>TEF (1 - 30000 µg/m³)  </li>
        ///                           <li> Dew Point      0.1 °C Td   </li></ul><br/>
        ///                           0,1 (GrainsM3)<ul> <li>TotalSurrey  (0-6553 GrainsM3, S total)</li>
        ///                           <li>TSRSurrey      (0-1023 GrainsM3, S reduced) </li>
        ///                           <li>ASU 3014  (0.1-2500.0 µg/m³ Benzol) </li></ul><br/></returns>
        public SensorData.AlarmSet GetAlarmSet(eAlarmChannel ch)
        {
            // Seven registers: enable and value index (one each), value and hysteresis floats (two
            // each), and limit (one). SetAlarmSet writes the same layout.
            var sr = new ModbusStreamReader(Interface.ReadHoldingRegisters(getAlarmChannelAddress(MOD_ADR_ALARMSET, ch), 7), WordOrder);
            return new SensorData.AlarmSet
            {
                Enable = sr.ReadU16() != 0,
                ValIdx = sr.ReadU16(),
                Value = sr.ReadFloat(),
                Hyst = sr.ReadFloat(),
                Lim = sr.ReadU16(),
            };
        }

        /// <summary>
        /// Set the alarm settings
        /// </summary>
        /// <param name="ch">Alarm channel you want to write</param>
        /// <param name="dat">
        /// Enable      0x00 OFF  (Alarm is OFF)<br/>
        ///             0x01 ON   (Alarm is ON)<br/>
        ///   <br/>
        /// ValueIndex  Channel 1 ValueIndex-Field
        ///  - 0x00     CV_Concentration
        ///  - 0x01     CVKalibriert
        ///  - 0x02     CVRoh
        ///  - 0x03     CVTb8                    (Only at AO2001 with CaN)
        ///  - 0x04     CVE0B1
        ///  - 0x05     CVE1B0
        ///  - 0x06     CVE1B1
        ///  - 0x07     CVE0B2
        ///    Channel 2 ValueIndex-Field
        ///  - 0x00     Druck                    (absolute)
        ///  - 0x01     Sauerstoff               (Calculated, only at AO2001 with ExternalO2Sensor, Default)
        ///  - 0x02     Sauerstoff (Icon)        (Measured, Icon at display), only with option board
        ///  - 0x03     Druckdifferenz
        ///  - 0x04     Staudruck                (Average absolute and differential pressure)
        ///  - 0x05     Gasgeschwindigkeit
        ///  - 0x06     Gasvolumenstrom
        ///  - 0x07     Normvolumenstrom
        ///  - 0x08     tmin
        ///  - 0x09     tmax
        ///  - 0x0A     Humidity                 (only AO2K)
        ///  - 0x0B     CO2 Calculated           (only AO2K Confi 011)
        ///  - 0x0C     CO2 Measured             (only AO2K Confi 012)
        /// <br/>
        /// Alarm setting (mg/m³)
        ///           Value of the desired alarmsetting
        /// <br/>
        /// Hysteresis (mg/m³)
        ///           Value of the alarmsetting hysteresis
        ///           Standard values:
        ///           1,0    (mg/m³) for
        ///             - PM  (1.000-100.000 mg/m³)
        ///             - Dust (1.000-100.000 mg/m³)
        ///             - Dust5(0.500-10.000 mg/m³)    
        ///           1,0    Vol% for O2
        ///           100    (ppm) for
        ///             - (SO2  (1-5000000 ppm)
        ///             - SO2L (1-100000 ppm)  
        ///             - CO   (1-10000 ppm)
        ///             - NO     (1-100000 ppm)
        ///             - NO2   (1-10000 ppm)
        ///             - NOx    (1-100000 ppm)
        ///             - H2S   (1-1000 ppm)
        ///             - NH3    (1-10000 ppm )
        ///             - O2V   (1.0-25.0 %Vol.)
        ///             - CxHy(Methan) (0-100)
        ///           1 (mg/m³)
        ///             - VOCM  (1.0-10000.0 mg/m³) 
        ///             - TEF (1 - 30000 µg/m³)  
        ///             - Dew Point      0.1 °C Td   
        /// <br/>
        ///           0,1 (GrainsM3)
        ///             - TotalSurrey  (0-6553 GrainsM3, S total)
        ///             - TSRSurrey      (0-1023 GrainsM3, S reduced) 
        ///             - ASU 3014  (0.1-2500.0 µg/m³ Benzol) 
        /// <br/>
        /// Limit Byte 0  Channel 1 (Limit Value for SV_Concentration in [mg/m³]
        ///  - 0x00  Linear
        ///  - 0x01  Multiply
        /// <br/>
        /// Limit Byte 1
        ///           Channel 1 (The root index of the "SV_Concentration")
        ///  - 0x00  ActualValue
        ///  -  0)  Oxygen (Vol.-% dry, 0 to 25)
        ///  -  1)  Outlet Gas Temperature (deg.C, -400 to 1600)
        ///  -  2)  Ambient temp. (deg.C, -40 to 120)
        ///  -  3)  Draft (mbar, -200 to 200)
        ///  -  4)  Draft (Pa, -20000 to 20000)
        ///  -  5)  Oxygen Reference (Vol.-% dry, 0 to 25)
        ///  -  6)  Excess Air (%, 0 to 5000)
        ///  -  7)  Boiler Efficiency (%, 0 to 100)
        ///  -  8)  CO (ppm dry, 0 to 10000)
        ///  -  9)  SO2 (ppm dry, 0 to 5000000)
        ///  - 10)  SO2 (mg/m³ dry, 0 to 14000000)
        ///  - 11)  NO (ppm dry, 0 to 100000)
        ///  - 12)  NO (mg/m³ dry, 0 to 200000)
        ///  - 13)  NO2 (ppm dry, 0 to 10000)
        ///  - 14)  NO2 (mg/m³ dry, 0 to 200000)
        ///  - 15)  CO2 (ppm wet, 0 to 220000)
        ///  - 16)  CO2 (Vol.-% wet, 0 to 22)
        ///  - 17)  H2S (ppm dry, 0 to 1000)
        ///  - 18)  NH3 (ppm dry, 0 to 10000)
        ///  - 19)  Voc (mg/m³ dry, 0 to 10000)
        ///  - 20)  O2 act. Ref. (Vol.-% dry, 0 to 25)
        ///  - 21)  Dust (mg/m³ dry, 0 to 30000)
        ///  - 22)  Dust5 (mg/m³ dry, 0 to 12000)
        ///  - 23)  PAHH (mV, 0 to 10000)
        ///  - 24)  PAHH Alarm (0 to 65535)
        ///  - 25)  CH4 (ppm dry, 0 to 100)
        ///  - 26)  PM1 (mg/m³ dry, 0 to 100000)
        ///  - 27)  PM2.5 (mg/m³ dry, 0 to 100000)
        ///  - 28)  PM10 (mg/m³ dry, 0 to 100000)
        ///  - 29)  TEF (µg/m³ dry, 1 to 30000)
        ///  - 30)  Grains Fuel (0 to 6553)
        ///  - 31)  Grains Fuel RSR (0 to 1024)
        ///  - 32)  Hg (µg/m³ dry, 0 to 3000)
        ///  - 33)  HCl (mg/m³ dry, 0 to 2000)
        ///  - 34)  Dewpoint (°C, 0 to 300)
        ///  - 35)  Dust2 (mg/m³ dry, 0 to 150000)
        ///  - 36)  HF (mg/m³ dry, 0 to 2000)
        ///  - 37)  HF wet (mg/m³ wet, 0 to 2000)
        ///  - 38)  Water [g/kg]
        ///  - 39)  Water [%]
        ///  - 40)  EtO (ppm dry, 0 to 10000)
        ///  - 41)  EtO (mg/m³ dry, 0 to 30000)
        ///  - 42)  Benzol (µg/m³ dry, 0 to 250000)
        ///  - 43)  Styrene (µg/m³ dry, 0 to 1000000)
        ///  - 44)  NMHC (ppm dry, 0 to 100000)
        ///  - 45)  H2Ouser (mg/m³ dry, 0 to 20000)
        ///  - 46)  <reserved>
        ///  - 47)  Dust3 (mg/m³ dry, 0 to 20000)
        ///  - 48)  Dust6 (mg/m³ dry, 0 to 30000)
        ///  - 49)  Dust-TI (mg/m³ dry, 0 to 60000)
        ///  - 50)  TEF (ng I-TEQ/Nm³, 0 to 9000)
        ///  <br/>
        ///  Channel 2 (The root index of the "SV_Concentration")
        ///  - 0x00  ActualValue
        ///  - 0)  Stack diameter (m, 0.050 to 10)
        ///  - 1)  Stack cross-sectional area (m², 0.002 to 70)
        ///  - 2)  Pressure, Actual (mbar, 10 to 3000)
        ///  - 3)  Moisture Content (Vol.-%, 0 to 70)
        ///  - 4)  Pressure, Absolute (mbar, 700 to 1300)
        ///  - 5)  Differential Pressure (mbar, -1333 to 1333)
        ///  - 6)  Gas Velocity (m/sec, 0 to 200)
        ///  - 7)  Gas Volume (Nm³/hr, 0 to 999999999)
        ///  - 8)  Gas Volume (m³/hr, 0 to 9999999999)
        ///  - 9)  Temperature (°C, -100 to 2000)
        ///  - 10)  Oxygen (Vol.-% dry, 0 to 25)
        ///  - 11)  O2 Reference Value (Vol.-%, 0 to 25)
        ///  - 12)  O2 Ref. Corr. Factor (-, 0 to 25)
        ///  - 13)  CO2, CEMKO Method Calculated (Vol.-% dry, 0 to 22)
        ///  - 14)  CO2, F-Factor Method (Vol.-% dry, 0 to 22)
        ///  - 15)  CO2, Measured (Vol.-% dry, 0 to 22)
        /// </param>
        public void SetAlarmSet(eAlarmChannel ch, SensorData.AlarmSet dat)
        {
            var sw = new ModbusStreamWriter(WordOrder);
            sw.Write((ushort)(dat.Enable ? 1 : 0));
            sw.Write(dat.ValIdx);
            sw.Write(dat.Value);
            sw.Write(dat.Hyst);
            sw.Write(dat.Lim);

            Interface.WriteMultipleRegisters(getAlarmChannelAddress(MOD_ADR_ALARMSET, ch), sw.GetBuffer());
        }

        public void setRelaisCk(bool enable)
        {
            // The relay check register takes 1 to enable and 0 to disable, written raw.
            Interface.WriteMultipleRegisters(MOD_ADR_RELAIS_CK, (enable) ? new ushort[] { 0x0001 } : new ushort[] { 0x0000 });
        }

        /// <summary>
        /// Set the state of the relais
        /// </summary>
        /// <param name="state">Set relais ON=1, OFF=0</param>
        public void SetRelaisState(SensorData.RelaisState state)
        {
            var data = new ushort[] { (state == SensorData.RelaisState.close) ? (ushort)0x0001 : (ushort)0x0000 };
            Interface.WriteMultipleRegisters(MOD_ADR_RELAIS, data);
        }

        public SensorData.MBusDat GetMBusSet()
        {
            // Ten registers hold five 32-bit values: primary address, id, medium, baud rate and
            // manufacturer code. Only the low byte of the byte-typed fields is kept.
            var sr = new ModbusStreamReader(Interface.ReadHoldingRegisters(MOD_ADR_MBUS_DAT, 10), WordOrder);
            return new SensorData.MBusDat
            {
                PrimAdr = (byte)sr.ReadU32(),
                Id = HexToHexString(sr.ReadU32()),
                Medium = (byte)sr.ReadU32(),
                Baudrate = (byte)sr.ReadU32(),
                Mfc = MfcToString((ushort)sr.ReadU32())
            };
        }

        public void SetMBusSet(SensorData.MBusDat dat)
        {
            var sw = new ModbusStreamWriter(WordOrder);

            sw.Write((uint)dat.PrimAdr);
            sw.Write(HexStringToHex(dat.Id));
            sw.Write((uint)dat.Medium);
            sw.Write((uint)dat.Baudrate);
            sw.Write((uint)StringToMfc(dat.Mfc));

            Interface.WriteMultipleRegisters(MOD_ADR_MBUS_DAT, sw.GetBuffer());
        }

        private uint HexStringToHex(string str)
        {
            // The id text is parsed as hexadecimal and must fit 32 bits. HexToHexString gives it
            // back as eight uppercase digits.
            return uint.Parse(str, System.Globalization.NumberStyles.HexNumber);
        }

        private string HexToHexString(uint hex)
        {
            return hex.ToString("X8");
        }

        private ushort StringToMfc(string mfc)
        {
            var mftcode = mfc.ToCharArray();
            // Three letters, each reduced by 64 to 1..26, are packed into 5-bit fields. "ABC"
            // gives 1*1024 + 2*32 + 3 = 1091. At least three characters are required, and
            // uppercase is assumed.
            return (ushort)(((mftcode[0] - 64) * 32 * 32) + ((mftcode[1] - 64) * 32) + mftcode[2] - 64);
        }

        private string MfcToString(ushort mfc)
        {
            string ret;
            var tmp = new char[3];
            // Zero means no code is set. Otherwise each 5-bit field plus 64 gives the letter back,
            // so 1091 becomes "ABC".
            if (mfc != 0)
            {
                tmp[0] = (char)((mfc / 1024) + 64);
                tmp[1] = (char)(((mfc - ((tmp[0] - 64) * 1024)) / 32) + 64);
                tmp[2] = (char)(mfc - ((tmp[0] - 64) * 1024) - ((tmp[1] - 64) * 32) + 64);
                ret = string.Format("{0}{1}{2}", tmp[0], tmp[1], tmp[2]);
            }
            else
                ret = "Unknown";
            return ret;
        }

        public List<SensorData.MBusVal> GetMBusValSet()
        {
            // 82 registers give one count plus up to 20 pairs of 32-bit values. A count above 20
            // would read past the data.
            var sr = new ModbusStreamReader(Interface.ReadHoldingRegisters(MOD_ADR_MBUS_VAL, 82), WordOrder);

            var list = new List<SensorData.MBusVal>();

            var n = sr.ReadU32();
            for (int i = 0; i < n; i++)
                list.Add(new SensorData.MBusVal(sr.ReadU32(), sr.ReadU32()));
            return list;
        }

        public void SetMBusValSet(List<SensorData.MBusVal> dat)
        {
            var sw = new ModbusStreamWriter(WordOrder);
            // The count is written first, then a value index and unit index for each entry: 2 + 4n
            // registers in all.
            sw.Write((uint)dat.Count);
            foreach (var val in dat)
            {
                sw.Write(val.valueIdx);
                sw.Write(val.unitIdx);
            }

            Interface.WriteMultipleRegisters(MOD_ADR_MBUS_VAL, sw.GetBuffer());
        }

        /// <summary>
        /// Set the ID of the measurement location
        /// </summary>
        /// <param name="dat">Max 8 characters</param>
        public void SetLocation(string dat)
        {
            var sw = new ModbusStreamWriter(WordOrder);
            // The location occupies eight registers, and GetLocation reads the same size.
            sw.Write(dat, 8);
            Interface.WriteMultipleRegisters(MOD_ADR_LOCATION, sw.GetBuffer());
        }

        /// <summary>
        /// Get the ID of the measurement location
        /// </summary>
        /// <returns>Max 8 characters</returns>
        public string GetLocation()
        {
            var sr = new ModbusStreamReader(Interface.ReadHoldingRegisters(MOD_ADR_LOCATION, 8), WordOrder);
            return sr.ReadString(8);
        }

        public enum eAlarmChannel
        {
            Ch1 = 0,
            Ch2 = 1
        }

        /// <summary>
        /// Get minimum pressure range of pressure sensor
        /// </summary>
        /// <returns>float</returns>
        public float get_MinPressure()
        {
            // Unlike the maximum, the minimum is returned as stored, without division.
            return getFloat(MOD_ADR_PRESS_SENSOR_MIN_RANGE);
        }

        /// <summary>
        /// Get maximum pressure range of Keller sensor
        /// </summary>
        /// <returns>float</returns>
        public float get_MaxPressure()
        {
            // The register holds mbar, so 10000 is returned as 10.0 (bar).
            return getFloat(MOD_ADR_PRESS_SENSOR_MAX_RANGE) / 1000.0f;
        }
        #endregion
    }
}
