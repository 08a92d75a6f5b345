/*
 * Plain settings record with default values and public get/set properties in the form
 * XmlSerializer needs.
 */
using CsControlsLib.ViewModel;
using MvvM_Helpers.ViewModel;
using MvvmFoundation.Wpf;
using Network.ViewModel;
using Sensor_Service_Software.Sensor;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Sensor_Service_Software.Model
{
    public class SettingsModel
    {

        public bool IsModbusRtuChecked { get; set; } = true;
        public bool IsModbusTcpChecked { get; set; } = false;

        public bool UseDefaultSettings { get; set; } = true;

        [XmlElement("IpAddressBytes", DataType = "hexBinary")]
        public byte[] IpAddressBytes { get; set; } = new byte[4] { 192,168,0,1}; 
        /// <summary>
        /// 502 is the standard Modbus TCP port.
        /// </summary>
        public ushort Port { get; set; } = 502;

        public int ModbusId { get; set; } = 1;
        public SerialPortSettingsViewModel SerialPortSettings { get; set; } = new SerialPortSettingsViewModel();

        public string SelectedUpdateFileName { get; set; }

        /// <summary>
        /// Starts as an empty list rather than null, so callers can add entries without a null
        /// check.
        /// </summary>
        public List<ValueUnitSetting> ValueUnitSettings { get; set; } = new List<ValueUnitSetting>();

        // Application Id
        public string ApplicationId { get; set; } = string.Empty;

        public eTheme SelectedTheme { get; set; } = eTheme.System;
    }
}
