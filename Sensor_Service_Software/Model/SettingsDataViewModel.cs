/*
 * Exposes a SettingsModel to WPF bindings. Each property reads and writes the matching field of
 * Data and raises PropertyChanged under its own name, so the plain model can be stored while the
 * UI stays in step. The constructor supplies a fresh SettingsModel with its default values.
 */
using CsControlsLib.ViewModel;
using MvvM_Helpers.ViewModel;
using MvvmFoundation.Wpf;
using Network.ViewModel;
using Sensor_Service_Software.Sensor;
using System;
using System.Collections.Generic;

namespace Sensor_Service_Software.Model
{
    public class SettingsDataViewModel : DataViewModel<SettingsModel>
    {
        public SettingsDataViewModel()
        {
            _Data = new SettingsModel();
        }

        /// <summary>
        /// The RTU and TCP flags are stored independently; setting one here does not clear the
        /// other.
        /// </summary>
        public bool IsModbusRtuChecked
        {
            get { return Data.IsModbusRtuChecked; }
            set
            {
                Data.IsModbusRtuChecked = value;
                RaisePropertyChanged("IsModbusRtuChecked");
            }
        }
        public bool IsModbusTcpChecked
        {
            get { return Data.IsModbusTcpChecked; }
            set
            {
                Data.IsModbusTcpChecked = value;
                RaisePropertyChanged("IsModbusTcpChecked");
            }
        }

        public bool UseDefaultSettings
        {
            get { return Data.UseDefaultSettings; }
            set
            {
                Data.UseDefaultSettings = value;
                RaisePropertyChanged("UseDefaultSettings");
            }
        }

        public IpAddressVM IpAddress
        {
            // A new IpAddressVM is built on every read, so edits to a returned object reach Data
            // only when that object is assigned back through the setter.
            get { return new IpAddressVM(Data.IpAddressBytes); }
            set
            {
                Data.IpAddressBytes = value.Bytes;
                RaisePropertyChanged("IpAddress");
            }
        }

        public ushort Port
        {
            get { return Data.Port; }
            set
            {
                Data.Port = value;
                RaisePropertyChanged("Port");
            }
        }

        public int ModbusId
        {
            get { return Data.ModbusId; }
            set
            {
                Data.ModbusId = value;
                RaisePropertyChanged("ModbusId");
            }
        }

        /// <summary>
        /// The setter swaps the whole serial-settings object, and bindings to its inner properties
        /// pick up the new object only through this notification.
        /// </summary>
        public SerialPortSettingsViewModel SerialPortSettings
        {
            get { return Data.SerialPortSettings; }
            set
            {
                Data.SerialPortSettings = value;
                RaisePropertyChanged("SerialPortSettings");
            }
        }

        public string SelectedUpdateFileName
        {
            get { return Data.SelectedUpdateFileName; }
            set
            {
                Data.SelectedUpdateFileName = value;
                RaisePropertyChanged("SelectedUpdateFileName");
            }
        }

        /// <summary>
        /// Replacing the list raises a notification, but adding to or removing from the existing
        /// list does not.
        /// </summary>
        public List<ValueUnitSetting> ValueUnitSettings
        {
            get { return Data.ValueUnitSettings; }
            set
            {
                Data.ValueUnitSettings = value;
                RaisePropertyChanged("ValueUnitSettings");
            }
        }

        public eTheme SelectedTheme
        {
            get { return Data.SelectedTheme; }
            set
            {
                Data.SelectedTheme = value;
                RaisePropertyChanged("SelectedTheme");
            }
        }

        // Application Id
        public string ApplicationId
        {
            get { return Data.ApplicationId; }
            // This setter raises no PropertyChanged, unlike the other properties, so bound views
            // do not refresh when it changes.
            set
            {
                Data.ApplicationId = value;
            }
        }
    }
}
