/*
 * Each test fills a MainWindowViewDataModel and calls one of its Set methods with `_modbus`. Where
 * the layout matters it checks raw registers through `_device`. It then reads everything into a
 * second, separate model through the matching Get methods and compares. Both models enable the
 * second analog and alarm channels, which the channel-2 checks need.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using ModbusLib;
using Network.ViewModel;
using Sensor_Service_Software.Model;
using SensorData;
using SensorStandIn;
using Xunit;

namespace SensorServiceSoftware.Tests
{
    /// <summary>
    /// The main window's settings groups, read and written as its commands do, against the stand-in.
    /// </summary>
    public class SensorSettingsTests : ConnectedStandIn
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so each test writes from a fresh `_data`.
        /// </summary>
        private readonly MainWindowViewDataModel _data = new MainWindowViewDataModel { IsAnalogCh2Enabled = true, IsAlarmCh2Enabled = true };

        /// <summary>
        /// The callback fills a model of its own, so no read-back value can come from `_data`.
        /// </summary>
        private MainWindowViewDataModel ReadBack(System.Action<MainWindowViewDataModel> get)
        {
            var data = new MainWindowViewDataModel { IsAnalogCh2Enabled = true, IsAlarmCh2Enabled = true };
            get(data);
            return data;
        }

        [Fact]
        public void ModbusRtuSettingsAreWrittenAndReadBack()
        {
            _data.ModbusSerialSettings.Id = 17;
            _data.ModbusSerialSettings.IsEnabled = true;
            _data.ModbusSerialSettings.SerialPortSettings.Baudrate = 9600;
            _data.ModbusSerialSettings.SerialPortSettings.Parity = Parity.Even;
            _data.ModbusSerialSettings.SerialPortSettings.Stopbits = StopBits.Two;
            _data.ModbusSerialSettings.WordOrder = eMbWordOrder.ABCD;
            _data.SetRs485(_modbus);

            // The six registers from 2000 are fixed exactly. The id 17 comes first and word order
            // ABCD is stored as 0xABCD.
            Assert.Equal(new ushort[] { 17, 5, 2, 1, 0xABCD, 0xFF }, _device.Registers.Skip(2000).Take(6));
            var read = ReadBack(d => d.GetRs485(_modbus)).ModbusSerialSettings;
            Assert.Equal((17, 9600, Parity.Even, StopBits.Two, eMbWordOrder.ABCD), (read.Id, read.SerialPortSettings.Baudrate, read.SerialPortSettings.Parity, read.SerialPortSettings.Stopbits, read.WordOrder));

            _device.Registers[2004] = 0x1234;   // a word order that is neither ABCD nor CDAB
            // An unrecognised value in the word-order register reads back as CDAB.
            Assert.Equal(eMbWordOrder.CDAB, ReadBack(d => d.GetRs485(_modbus)).ModbusSerialSettings.WordOrder);
        }

        [Fact]
        public void AnalogOutputsAndAlarmsOfBothChannelsAreWrittenAndReadBack()
        {
            // Channel 1 maps value set 2 to -20 at 4 mA and 80 at 20 mA, and channel 2 maps set 3
            // to 0 and 100.
            _data.AnalogValueSetIndex_Ch1 = 2; _data.Analog_4mA_Ch1 = -20; _data.Analog_20mA_Ch1 = 80;
            _data.AnalogValueSetIndex_Ch2 = 3; _data.Analog_4mA_Ch2 = 0; _data.Analog_20mA_Ch2 = 100;
            _data.ErrorIndex = eAnalogError.ErrorLowLimit;
            _data.SetAnalogOutputs(_modbus);
            // Channel 1 alarm uses value index 4 with limit index 1 and hysteresis 2. Channel 2
            // uses value index 1, limit 30 and hysteresis 1.
            _data.IsAlarmEnabled = true; _data.AlarmValueIndex = 4; _data.AlarmLimitIndex = 1; _data.AlarmValue = -40; _data.AlarmHysterese = 2;
            _data.AlarmCh2Enabled = true; _data.AlarmCh2ValueIndex = 1; _data.AlarmCh2Value = 30; _data.AlarmCh2Hysterese = 1;
            _data.SetAlarms(_modbus);

            var read = ReadBack(d => { d.GetAnalogOutputs(_modbus); d.GetAlarms(_modbus); });
            Assert.Equal((2, -20f, 80f, eAnalogError.ErrorLowLimit), (read.AnalogValueSetIndex_Ch1, read.Analog_4mA_Ch1, read.Analog_20mA_Ch1, read.ErrorIndex));
            Assert.Equal((3, 0f, 100f), (read.AnalogValueSetIndex_Ch2, read.Analog_4mA_Ch2, read.Analog_20mA_Ch2));
            // UnitAlarm is not written, only derived on read, and value index 4 gives "°Ctd".
            Assert.Equal((true, 4, 1, -40f, 2f, "°Ctd"), (read.IsAlarmEnabled, read.AlarmValueIndex, read.AlarmLimitIndex, read.AlarmValue, read.AlarmHysterese, read.UnitAlarm));
            Assert.Equal((true, 1, 30f, 1f), (read.AlarmCh2Enabled, read.AlarmCh2ValueIndex, read.AlarmCh2Value, read.AlarmCh2Hysterese));
        }

        [Fact]
        public void MBusSettingsAndValueRowsAreWrittenAndReadBack()
        {
            // GetMBus takes the same list of quantities and units, and the read-back row names
            // come from it.
            var values = new List<ValUnit> { new ValUnit("Temperature", new List<string> { "°C", "°F" }), new ValUnit("Dew point", new List<string> { "°Ctd", "°Ftd" }) };
            _data.MBusDat.PrimAddr = 5; _data.MBusDat.ID = "0012AB34"; _data.MBusDat.Medium = 10; _data.MBusDat.Br_index = 2; _data.MBusDat.Mfc = "ABC";
            // One value row selects Dew point with its second unit, °Ftd, and both names must come
            // back after the round trip.
            _data.MBusValueList.Add(new BusValue(values) { SelectedValue = "Dew point" });
            _data.MBusValueList[0].SelectedUnit = "°Ftd";
            _data.SetMBus(_modbus);

            var read = ReadBack(d => d.GetMBus(_modbus, values));
            Assert.Equal((5, "0012AB34", 10, 2, "ABC"), ((int)read.MBusDat.PrimAddr, read.MBusDat.ID, (int)read.MBusDat.Medium, (int)read.MBusDat.Br_index, read.MBusDat.Mfc));
            Assert.Equal(("Dew point", "°Ftd"), (read.MBusValueList.Single().SelectedValue, read.MBusValueList.Single().SelectedUnit));
        }

        [Fact]
        public void EthernetModbusTcpAndDisplaySettingsAreWrittenAndReadBack()
        {
            // Each IpAddressVM wraps four bytes, and its dotted AddressString is what the
            // read-back compares.
            _data.EthernetData.IpAddress = new IpAddressVM(new byte[] { 10, 0, 0, 7 });
            _data.EthernetData.Mask = new IpAddressVM(new byte[] { 255, 255, 255, 0 });
            _data.EthernetData.Gateway = new IpAddressVM(new byte[] { 10, 0, 0, 1 });
            _data.EthernetData.Dns = new IpAddressVM(new byte[] { 10, 0, 0, 2 });
            _data.EthernetData.HostName = "sensor1";
            _data.SetEthernet(_modbus);
            // WordOrderMBTCPSelItem is a string, "ABCD" here, and comes back as the same string.
            _data.ModbusTcpData.Id = 3; _data.ModbusTcpData.Port = 1502; _data.WordOrderMBTCPSelItem = "ABCD";
            _data.SetModbusTcp(_modbus);
            // Display settings are brightness 80, rotation and dimming on, and timeout 30, all
            // read back as unsigned values.
            _data.BlBrightness = 80; _data.LCDRotate = true; _data.LCDDim = true; _data.LCDTimeOut = 30;
            _data.SetDisplay(_modbus);

            // Only GetEthernet and GetDisplay run, yet ModbusTcpData and the word order are
            // checked, so GetEthernet fills those too.
            var read = ReadBack(d => { d.GetEthernet(_modbus); d.GetDisplay(_modbus); });
            Assert.Equal(("10.0.0.7", "255.255.255.0", "10.0.0.1", "10.0.0.2", "sensor1"), (read.EthernetData.IpAddress.AddressString,
                read.EthernetData.Mask.AddressString, read.EthernetData.Gateway.AddressString, read.EthernetData.Dns.AddressString, read.EthernetData.HostName));
            Assert.Equal((3u, 1502u, "ABCD"), (read.ModbusTcpData.Id, read.ModbusTcpData.Port, read.WordOrderMBTCPSelItem));
            Assert.Equal((80u, true, true, 30u), (read.BlBrightness, read.LCDRotate, read.LCDDim, read.LCDTimeOut));
        }
    }
}
