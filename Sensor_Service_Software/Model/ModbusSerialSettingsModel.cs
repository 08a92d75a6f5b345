/*
 * Holds the RS-485 Modbus slave settings shown in the UI and converts them to and from the
 * device's Rs485Setting record. Set treats the record's baud, parity and stop-bit numbers as
 * positions in the SerialPortSettings lists, and Get turns the current selections back into those
 * positions. Both directions therefore rely on the lists keeping the same order as the device's
 * numbering.
 */
using CsControlsLib.ViewModel;
using MvvmFoundation.Wpf;
using Sensor_Service_Software.Sensor;
using SensorData;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace Sensor_Service_Software.Model
{
    public class ModbusSerialSettingsModel : ObservableObject
    {
        private byte _Id = 1;
        public byte Id
        {
            get { return _Id; }
            set { _Id = value;  RaisePropertyChanged("Id"); }
        }

        private bool _IsEnabled;
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set { _IsEnabled = value;  RaisePropertyChanged("IsEnabled"); }
        }

        private SerialPortSettingsViewModel _SerialPortSettings = new SerialPortSettingsViewModel();
        public SerialPortSettingsViewModel SerialPortSettings
        {
            get { return _SerialPortSettings;}
            set { _SerialPortSettings = value; RaisePropertyChanged("SerialPortSettings"); }

        }

        private eMbWordOrder _WordOrder = eMbWordOrder.CDAB;
        public eMbWordOrder WordOrder
        {
            get { return _WordOrder; }
            set { _WordOrder = value; RaisePropertyChanged("WordOrder"); }
        }

        public List<string> WordOrderList
        {
            get
            {
                return  Enum.GetNames(typeof(eMbWordOrder)).ToList();
            }
        }


        /// <summary>
        /// An index past the end of a list throws here. Parity and stop bits are then parsed by
        /// name, so each list entry must match a Parity or StopBits enum name or Enum.Parse throws.
        /// </summary>
        public void Set(Rs485Setting set)
        {
            Id = set.ID;
            IsEnabled = set.Enable;

            SerialPortSettings.Baudrate = _SerialPortSettings.BaudrateList[set.Baud];
            SerialPortSettings.Parity = (Parity)Enum.Parse(typeof(Parity), _SerialPortSettings.ParityList[set.Par]);
            SerialPortSettings.Stopbits = (StopBits)Enum.Parse(typeof(StopBits), _SerialPortSettings.StopbitList[set.Stop]);

            // Only ABCD and CDAB are accepted; any other stored value falls back to CDAB.
            if( (set.WordOrder == (ushort)eMbWordOrder.ABCD) || (set.WordOrder == (ushort)eMbWordOrder.CDAB) )
                WordOrder = (eMbWordOrder)set.WordOrder;
            else
                WordOrder = eMbWordOrder.CDAB;       // Default

        }

        public Rs485Setting Get()
        {
            Rs485Setting set = new Rs485Setting();

            set.ID = Id;

            // A selection missing from its list makes IndexOf return -1, which the byte cast turns
            // into 255.
            set.Baud = (byte)_SerialPortSettings.BaudrateList.IndexOf(_SerialPortSettings.Baudrate);
            set.Par = (byte)_SerialPortSettings.ParityList.IndexOf(_SerialPortSettings.Parity.ToString());
            set.Stop = (byte)_SerialPortSettings.StopbitList.IndexOf(_SerialPortSettings.Stopbits.ToString());

            set.Enable = _IsEnabled;

            set.WordOrder = (ushort)_WordOrder;

            return set;
        }


    }
}
