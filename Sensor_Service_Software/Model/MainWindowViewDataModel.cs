/*
 * Holds the main window's bindable sensor settings and copies them to and from the sensor through
 * the CsModbus instance passed to each Get or Set method. A Get method reads one settings group
 * from the device and assigns the values through the public setters, so every change raises its
 * notification. A Set method builds the device record from the current property values and writes
 * it. The second analog and alarm channels are read or written only while IsAnalogCh2Enabled or
 * IsAlarmCh2Enabled is true, so that flag must be set before the matching call. No method here
 * catches exceptions, so parse and bus errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Windows.Controls;

using DevExpress.Xpf.Core;

using Sensor_Service_Software.View;
using SensorData;
using ModbusLib;
using Network.ViewModel;

// Custom Helpers
using CsControlsLib.Data;
using MvvmFoundation.Wpf;

namespace Sensor_Service_Software.Model
{
    /// <summary>
    /// Bindable state of the main window: connection, menus, analog outputs, alarms, bus, Ethernet
    /// and display settings, and the hosted service and settings controls. Setters raise change
    /// notification by literal name, so a renamed property needs its string renamed too.
    /// </summary>
    public class MainWindowViewDataModel : ObservableObject
    {
        private string _title;
        private Theme _selectedTheme;

        private string _LogoPath;
        private bool _IsAboutMenuEnabled;

        private eConnectionStatus _ConnectionState;
        private bool _IsConnected = false;

        private bool _IsServiceMenuEnabled = false;
        private bool _IsFactoryMenuEnabled = false;
        private bool _isSuperUser;

        private bool _IsSensorError = false;

        /// <summary>
        /// Created up front so GetRs485 and SetRs485 can use it before anything else has assigned
        /// it.
        /// </summary>
        private ModbusSerialSettingsModel _ModbusSerialSettings = new ModbusSerialSettingsModel();
        private bool _IsExtendedValuesAvailable;
        private bool _IsActualValuesAvailable;
        private bool _IsRawValuesAvailable;

        /// <summary>
        /// Stored and announced like the other values; nothing in this class reads it from the
        /// device.
        /// </summary>
        private TimeSpan _StartupTime;

        // Analog Output
        public List<string> AnalogOutputValues { get; set; } = new List<string>();
        /// <summary>
        /// Per-channel positions in AnalogOutputValues, copied unchanged to and from the device's
        /// Index field.
        /// </summary>
        private int _AnalogValueSetIndex_Ch1;
        private int _AnalogValueSetIndex_Ch2;

        private float _Analog_4mA_Ch1;
        private float _Analog_4mA_Ch2;
        private float _Analog_20mA_Ch1;
        private float _Analog_20mA_Ch2;

        /// <summary>
        /// Error handling choice for the analog outputs, separate from the per-channel values.
        /// </summary>
        private eAnalogError _ErrorIndex;
        private bool _IsAnalogCh2Enabled;

        // Alarms
        private bool _IsAlarmEnabled;
        /// <summary>
        /// Filled from outside; the alarm index properties are positions in this list, and the same
        /// numbers are also used as SSUnits indexes.
        /// </summary>
        public List<string> AlarmValues { get; set; } = new List<string>();

        private int _AlarmValueIndex;
        private int _AlarmLimitIndex;
        private float _AlarmValue;
        private string _UnitAlarm;
        private float _AlarmHysterese;

        /// <summary>
        /// AlarmCh2Enabled and IsAlarmCh2Enabled are two separate flags with separate
        /// notifications.
        /// </summary>
        private bool _AlarmCh2Enabled;
        private bool _IsAlarmCh2Enabled;
        private int _AlarmCh2ValueIndex;
        private int _AlarmCh2LimitIndex;
        private float _AlarmCh2Value;
        private string _UnitAlarmCh2;
        private float _AlarmCh2Hysterese;

        // Bus
        private bool _IsMbusEnabled;
        /// <summary>
        /// MBusDat, SelMBusVal, ModbusTcpData and SelectedTheme raise no change notification, so
        /// replacing them does not refresh bound views.
        /// </summary>
        MBusData _mBusDat = new MBusData();
        /// <summary>
        /// Stays null until something assigns a row, because the constructor does not set it.
        /// </summary>
        private BusValue _selMBusVal;
        private ObservableCollection<BusValue> _MBusValueList = new ObservableCollection<BusValue>();

        private bool _IsEthernetEnabled;
        EthernetData _ethernetData = new EthernetData();
        /// <summary>
        /// Second Ethernet record kept alongside the editable one, bound as EthernetDataActual.
        /// </summary>
        EthernetData _ethernetDataActual = new EthernetData();
        ModbusTcpData _modbusTcpData = new ModbusTcpData();

        /// <summary>
        /// Holds the name of an eMbWordOrder member as text, so the view can bind a string;
        /// SetModbusTcp parses it back into the enum.
        /// </summary>
        private string _WordOrderMBTCPSelItem;

        private bool _IsDisplayInstalled;


        private uint _BlBrightness;
        private bool _LCDRotate;
        private bool _LCDDim;
        private uint _LCDTimeOut;

        /// <summary>
        /// The service and settings views hosted by the main window; setting them notifies, so the
        /// window can swap content at run time.
        /// </summary>
        private UserControl _ServiceUC;        
        private UserControl _SettingsUC;


        public string Title
        {
            get { return _title; }
            set { _title = value; RaisePropertyChanged("Title"); }
        }

        /// <summary>
        /// No RaisePropertyChanged here, so bindings only see the value present when they first
        /// read it.
        /// </summary>
        public Theme SelectedTheme
        {
            get { return _selectedTheme; }
            set { _selectedTheme = value; }
        }

        public string LogoPath
        {
            get { return _LogoPath; }
            set { _LogoPath = value; RaisePropertyChanged("LogoPath"); }
        }

        public bool IsAboutMenuEnabled
        {
            get { return _IsAboutMenuEnabled; }
            set { _IsAboutMenuEnabled = value; RaisePropertyChanged("IsAboutMenuEnabled"); }
        }





        public eConnectionStatus ConnectionState
        {
            get { return _ConnectionState; }
            set { _ConnectionState = value; RaisePropertyChanged("ConnectionState"); }
        }

        public bool IsConnected
        {
            get { return _IsConnected; }
            set { _IsConnected = value; RaisePropertyChanged("IsConnected"); }
        }

        public bool IsServiceMenuEnabled
        {
            get { return _IsServiceMenuEnabled; }
            set { _IsServiceMenuEnabled = value; RaisePropertyChanged("IsServiceMenuEnabled"); }
        }

        public bool IsFactoryMenuEnabled
        {
            get { return _IsFactoryMenuEnabled; }
            set { _IsFactoryMenuEnabled = value; RaisePropertyChanged("IsFactoryMenuEnabled"); }
        }

        public bool IsSuperUser
        {
            get { return _isSuperUser; }
            set { _isSuperUser = value; RaisePropertyChanged("IsSuperUser"); }
        }

        public bool IsSensorError
        {
            get { return _IsSensorError; }
            set { _IsSensorError = value; RaisePropertyChanged("IsSensorError"); }
        }




        public ModbusSerialSettingsModel ModbusSerialSettings
        {
            get { return _ModbusSerialSettings; }
            set { _ModbusSerialSettings = value; RaisePropertyChanged("ModbusSerialSettings"); }
        }

        public bool IsExtendedValuesAvailable
        {
            get { return _IsExtendedValuesAvailable; }
            set { _IsExtendedValuesAvailable = value; RaisePropertyChanged("IsExtendedValuesAvailable"); }
        }

        public bool IsActualValuesAvailable
        {
            get { return _IsActualValuesAvailable; }
            set { _IsActualValuesAvailable = value; RaisePropertyChanged("IsActualValuesAvailable"); }
        }

        public bool IsRawValuesAvailable
        {
            get { return _IsRawValuesAvailable; }
            set { _IsRawValuesAvailable = value; RaisePropertyChanged("IsRawValuesAvailable"); }
        }

        public TimeSpan StartupTime
        {
            get { return _StartupTime; }
            set { _StartupTime = value; RaisePropertyChanged("StartupTime"); }
        }





        public int AnalogValueSetIndex_Ch1
        {
            get { return _AnalogValueSetIndex_Ch1; }
            set { _AnalogValueSetIndex_Ch1 = value; RaisePropertyChanged("AnalogValueSetIndex_Ch1"); }
        }

        public int AnalogValueSetIndex_Ch2
        {
            get { return _AnalogValueSetIndex_Ch2; }
            set { _AnalogValueSetIndex_Ch2 = value; RaisePropertyChanged("AnalogValueSetIndex_Ch2"); }
        }

        public float Analog_4mA_Ch1
        {
            get { return _Analog_4mA_Ch1; }
            set { _Analog_4mA_Ch1 = value; RaisePropertyChanged("Analog_4mA_Ch1"); }
        }

        public float Analog_4mA_Ch2
        {
            get { return _Analog_4mA_Ch2; }
            set { _Analog_4mA_Ch2 = value; RaisePropertyChanged("Analog_4mA_Ch2"); }
        }

        public float Analog_20mA_Ch1
        {
            get { return _Analog_20mA_Ch1; }
            set { _Analog_20mA_Ch1 = value; RaisePropertyChanged("Analog_20mA_Ch1"); }
        }

        public float Analog_20mA_Ch2
        {
            get { return _Analog_20mA_Ch2; }
            set { _Analog_20mA_Ch2 = value; RaisePropertyChanged("Analog_20mA_Ch2"); }
        }

        public eAnalogError ErrorIndex
        {
            get { return _ErrorIndex; }
            set { _ErrorIndex = value; RaisePropertyChanged("ErrorIndex"); }
        }

        public bool IsAnalogCh2Enabled
        {
            get { return _IsAnalogCh2Enabled; }
            set { _IsAnalogCh2Enabled = value; RaisePropertyChanged("IsAnalogCh2Enabled"); }
        }





        public bool IsAlarmEnabled
        {
            get { return _IsAlarmEnabled; }
            set { _IsAlarmEnabled = value; RaisePropertyChanged("IsAlarmEnabled"); }
        }

        public int AlarmValueIndex
        {
            get { return _AlarmValueIndex; }
            // Setting the index also refreshes UnitAlarm from SSUnits; the cast to uint turns a
            // negative index into a large value.
            set { _AlarmValueIndex = value; UnitAlarm = SSUnits.getUnitName((uint)_AlarmValueIndex); RaisePropertyChanged("AlarmValueIndex"); }
        }

        public int AlarmLimitIndex
        {
            get { return _AlarmLimitIndex; }
            set { _AlarmLimitIndex = value; RaisePropertyChanged("AlarmLimitIndex"); }
        }

        public float AlarmValue
        {
            get { return _AlarmValue; }
            set { _AlarmValue = value; RaisePropertyChanged("AlarmValue"); }
        }

        public string UnitAlarm
        {
            get { return _UnitAlarm; }
            set { _UnitAlarm = value; RaisePropertyChanged("UnitAlarm"); }
        }

        public float AlarmHysterese
        {
            get { return _AlarmHysterese; }
            set { _AlarmHysterese = value; RaisePropertyChanged("AlarmHysterese"); }
        }

        public bool AlarmCh2Enabled
        {
            get { return _AlarmCh2Enabled; }
            set { _AlarmCh2Enabled = value; RaisePropertyChanged("AlarmCh2Enabled"); }
        }

        public bool IsAlarmCh2Enabled
        {
            get { return _IsAlarmCh2Enabled; }
            set { _IsAlarmCh2Enabled = value; RaisePropertyChanged("IsAlarmCh2Enabled"); }
        }

        public int AlarmCh2ValueIndex
        {
            get { return _AlarmCh2ValueIndex; }
            // Same unit lookup as channel 1, feeding UnitAlarmCh2.
            set { _AlarmCh2ValueIndex = value; UnitAlarmCh2 = SSUnits.getUnitName((uint)_AlarmCh2ValueIndex); RaisePropertyChanged("AlarmCh2ValueIndex"); }
        }

        public int AlarmCh2LimitIndex
        {
            get { return _AlarmCh2LimitIndex; }
            set { _AlarmCh2LimitIndex = value; RaisePropertyChanged("AlarmCh2LimitIndex"); }
        }

        public float AlarmCh2Value
        {
            get { return _AlarmCh2Value; }
            set { _AlarmCh2Value = value; RaisePropertyChanged("AlarmCh2Value"); }
        }

        public string UnitAlarmCh2
        {
            get { return _UnitAlarmCh2; }
            set { _UnitAlarmCh2 = value; RaisePropertyChanged("UnitAlarmCh2"); }
        }

        public float AlarmCh2Hysterese
        {
            get { return _AlarmCh2Hysterese; }
            set { _AlarmCh2Hysterese = value; RaisePropertyChanged("AlarmCh2Hysterese"); }
        }

        public bool IsMbusEnabled { get => _IsMbusEnabled; set { _IsMbusEnabled = value; RaisePropertyChanged("IsMbusEnabled"); } }
        public MBusData MBusDat { get => _mBusDat; set => _mBusDat = value; }
        public BusValue SelMBusVal { get => _selMBusVal; set => _selMBusVal = value; }
        /// <summary>
        /// Replacing the collection notifies, but changes inside it are signalled by the
        /// ObservableCollection itself.
        /// </summary>
        public ObservableCollection<BusValue> MBusValueList { get => _MBusValueList; set { _MBusValueList = value; RaisePropertyChanged("MBusValueList"); } }

        public bool IsEthernetEnabled { get => _IsEthernetEnabled; set { _IsEthernetEnabled = value; RaisePropertyChanged("IsEthernetEnabled"); } }
        public EthernetData EthernetData { get => _ethernetData; set { _ethernetData = value; RaisePropertyChanged("EthernetData"); } }
        public EthernetData EthernetDataActual { get => _ethernetDataActual; set { _ethernetDataActual = value; RaisePropertyChanged("EthernetDataActual"); } }
        public ModbusTcpData ModbusTcpData { get => _modbusTcpData; set => _modbusTcpData = value; }

        public string WordOrderMBTCPSelItem { get => _WordOrderMBTCPSelItem; set { _WordOrderMBTCPSelItem = value; RaisePropertyChanged("WordOrderMBTCPSelItem"); } }


        public bool IsDisplayInstalled { get => _IsDisplayInstalled; set { _IsDisplayInstalled = value; RaisePropertyChanged("IsDisplayInstalled"); } }




        public uint BlBrightness { get => _BlBrightness; set { _BlBrightness = value; RaisePropertyChanged("BlBrightness"); } }
        public bool LCDRotate { get => _LCDRotate; set { _LCDRotate = value; RaisePropertyChanged("LCDRotate"); } }
        public bool LCDDim { get => _LCDDim; set { _LCDDim = value; RaisePropertyChanged("LCDDim"); } }
        public uint LCDTimeOut { get => _LCDTimeOut; set { _LCDTimeOut = value; RaisePropertyChanged("LCDTimeOut"); } }




        public UserControl ServiceUC { get => _ServiceUC; set { _ServiceUC = value; RaisePropertyChanged("ServiceUC"); } }
        public UserControl SettingsUC { get => _SettingsUC; set { _SettingsUC = value; RaisePropertyChanged("SettingsUC"); } }



        // Each group of settings is read from and written to the sensor with the calls CsModbus offers for it.

        public void GetRs485(CsModbus modbus) => ModbusSerialSettings.Set(modbus.getRs485());

        /// <summary>
        /// Writes whatever ModbusSerialSettings.Get returns, so assigning a new
        /// ModbusSerialSettings object changes what is sent.
        /// </summary>
        public void SetRs485(CsModbus modbus) => modbus.setRs485(ModbusSerialSettings.Get());

        /// <summary>
        /// The value index of each channel is a position in AnalogOutputValues, where 0 is "Disabled".
        /// </summary>
        public void GetAnalogOutputs(CsModbus modbus)
        {
            // ErrorIndex is read from channel 1 only and SetAnalogOutputs writes it to both
            // channels, so in this model the two channels always share one error choice.
            AnaSetDat ch1 = modbus.getAnaSettings(eAnalogChannel.Ch1);
            AnalogValueSetIndex_Ch1 = ch1.Index;
            ErrorIndex = (eAnalogError)ch1.ErrorIndex;
            Analog_4mA_Ch1 = ch1.ScaleLow;
            Analog_20mA_Ch1 = ch1.ScaleHigh;
            // While channel 2 is disabled its properties keep their earlier values; they are not
            // cleared.
            if (IsAnalogCh2Enabled)
            {
                AnaSetDat ch2 = modbus.getAnaSettings(eAnalogChannel.Ch2);
                AnalogValueSetIndex_Ch2 = ch2.Index;
                Analog_4mA_Ch2 = ch2.ScaleLow;
                Analog_20mA_Ch2 = ch2.ScaleHigh;
            }
        }

        public void SetAnalogOutputs(CsModbus modbus)
        {
            // Channel 1 is always written. ErrorIndex goes back to the device as the integer value
            // of the enum.
            modbus.setAnaSettings(eAnalogChannel.Ch1, new AnaSetDat { Index = AnalogValueSetIndex_Ch1, ErrorIndex = (int)ErrorIndex, ScaleLow = Analog_4mA_Ch1, ScaleHigh = Analog_20mA_Ch1 });
            if (IsAnalogCh2Enabled)
                modbus.setAnaSettings(eAnalogChannel.Ch2, new AnaSetDat { Index = AnalogValueSetIndex_Ch2, ErrorIndex = (int)ErrorIndex, ScaleLow = Analog_4mA_Ch2, ScaleHigh = Analog_20mA_Ch2 });
        }

        public void GetAlarms(CsModbus modbus)
        {
            // AlarmValueIndex is assigned through its setter, so UnitAlarm is refreshed from the
            // value index the device returns.
            AlarmSet ch1 = modbus.GetAlarmSet(CsModbus.eAlarmChannel.Ch1);
            IsAlarmEnabled = ch1.Enable;
            AlarmValueIndex = ch1.ValIdx;
            AlarmLimitIndex = ch1.Lim;
            AlarmValue = ch1.Value;
            AlarmHysterese = ch1.Hyst;
            // IsAlarmCh2Enabled only decides whether channel 2 is read; the device's own enable
            // state for that channel lands in AlarmCh2Enabled, and reading never changes the gate.
            if (IsAlarmCh2Enabled)
            {
                AlarmSet ch2 = modbus.GetAlarmSet(CsModbus.eAlarmChannel.Ch2);
                AlarmCh2Enabled = ch2.Enable;
                AlarmCh2ValueIndex = ch2.ValIdx;
                AlarmCh2LimitIndex = ch2.Lim;
                AlarmCh2Value = ch2.Value;
                AlarmCh2Hysterese = ch2.Hyst;
            }
        }

        public void SetAlarms(CsModbus modbus)
        {
            // The casts to ushort wrap out-of-range indexes: an index of -1, such as a combo box
            // with no selection, is sent as 65535.
            modbus.SetAlarmSet(CsModbus.eAlarmChannel.Ch1, new AlarmSet { Enable = IsAlarmEnabled, ValIdx = (ushort)AlarmValueIndex, Lim = (ushort)AlarmLimitIndex, Value = AlarmValue, Hyst = AlarmHysterese });
            if (IsAlarmCh2Enabled)
                modbus.SetAlarmSet(CsModbus.eAlarmChannel.Ch2, new AlarmSet { Enable = AlarmCh2Enabled, ValIdx = (ushort)AlarmCh2ValueIndex, Lim = (ushort)AlarmCh2LimitIndex, Value = AlarmCh2Value, Hyst = AlarmCh2Hysterese });
        }

        /// <summary>
        /// The bus values are rows of BusValue over the sensor's M-Bus value list; a row's unit is
        /// stored as its index in SSUnits.
        /// </summary>
        public void GetMBus(CsModbus modbus, List<ValUnit> mBusValues)
        {
            // Copies field by field into the existing MBusDat object instead of replacing it. This
            // keeps the same instance bound, which matters because the MBusDat setter raises no
            // notification.
            MBusDat dat = modbus.GetMBusSet();
            MBusDat.PrimAddr = dat.PrimAdr;
            MBusDat.ID = dat.Id;
            MBusDat.Medium = dat.Medium;
            MBusDat.Br_index = dat.Baudrate;
            MBusDat.Mfc = dat.Mfc;
            // The rows are built in a new collection and assigned once at the end, so
            // MBusValueList raises a single notification with the complete list. SequenceNumber is
            // taken before Add, so the rows are numbered 1, 2, 3 in device order.
            var list = new ObservableCollection<BusValue>();
            foreach (MBusVal val in modbus.GetMBusValSet())
                list.Add(new BusValue((int)val.valueIdx, (int)val.unitIdx, mBusValues) { SequenceNumber = list.Count + 1 });
            MBusValueList = list;
        }

        public void SetMBus(CsModbus modbus)
        {
            // The header record is written before the value list. The two writes are separate
            // calls, so if the second one fails the header is already on the device.
            modbus.SetMBusSet(new MBusDat { PrimAdr = MBusDat.PrimAddr, Id = MBusDat.ID, Medium = MBusDat.Medium, Baudrate = MBusDat.Br_index, Mfc = MBusDat.Mfc });
            var list = new List<MBusVal>();
            foreach (BusValue val in MBusValueList)
                list.Add(new MBusVal((uint)val.ValueNameList.IndexOf(val.SelectedValue), SSUnits.getUnitIndex(val.SelectedUnit)));
            modbus.SetMBusValSet(list);
        }

        public void GetEthernet(CsModbus modbus)
        {
            // The host name is set after the new EthernetData is assigned. Setting it on the old
            // object first would lose it when the object is replaced.
            EthernetData = ToEthernetData(modbus.GetIpSettings());
            EthernetData.HostName = modbus.GetHostName();
            // The actual settings come from a separate device call and carry no host name.
            EthernetDataActual = ToEthernetData(modbus.GetIpSettingsActual());
            // ModbusTcpData is filled in place, then its word order is turned into an enum name
            // string for the bound selector.
            ModbusTcpData.Set(modbus.GetModbusTcpSettings());
            WordOrderMBTCPSelItem = ModbusTcpData.WordOder.ToString();
        }

        /// <summary>
        /// Builds a new EthernetData each time and wraps every address in its own view model.
        /// HostName is not part of IpSettings, so the caller has to fill it in.
        /// </summary>
        private static EthernetData ToEthernetData(IpSettings set) => new EthernetData
        {
            IsDHCPEnabled = set.Dhcp,
            Mac = new MacAddressVM(set.MacAddress),
            IpAddress = new IpAddressVM(set.IpAddress),
            Mask = new IpAddressVM(set.SubnetMask),
            Gateway = new IpAddressVM(set.StdGateway),
            Dns = new IpAddressVM(set.DnsServer),
        };

        public void SetEthernet(CsModbus modbus)
        {
            // The MAC address is not written back. IPAddress.Parse throws FormatException on
            // malformed text while the initializer is still being evaluated, so in that case
            // neither SetIpSettings nor SetHostName is called.
            modbus.SetIpSettings(new IpSettings
            {
                Dhcp = EthernetData.IsDHCPEnabled,
                IpAddress = IPAddress.Parse(EthernetData.IpAddress.AddressString),
                SubnetMask = IPAddress.Parse(EthernetData.Mask.AddressString),
                StdGateway = IPAddress.Parse(EthernetData.Gateway.AddressString),
                DnsServer = IPAddress.Parse(EthernetData.Dns.AddressString),
            });
            // The host name goes in its own call after the IP settings, so a failure here leaves
            // the new IP settings already written.
            modbus.SetHostName(EthernetData.HostName);
        }

        public void SetModbusTcp(CsModbus modbus)
        {
            // Enum.Parse accepts a member name, matched by case, or a numeric string. A null
            // selection throws ArgumentNullException and unknown text throws ArgumentException, in
            // both cases before anything is written.
            ModbusTcpData.WordOder = (eMbWordOrder)Enum.Parse(typeof(eMbWordOrder), WordOrderMBTCPSelItem);
            modbus.SetModbusTcpSettings(ModbusTcpData.GetSettings());
        }

        public void GetDisplay(CsModbus modbus)
        {
            // The four display values are copied into their properties, and each setter raises its
            // notification.
            DisplaySet set = modbus.GetDispSet();
            BlBrightness = set.BlValue;
            LCDRotate = set.Rotate;
            LCDDim = set.DimEnable;
            LCDTimeOut = set.DimTimeout;
        }

        public void SetDisplay(CsModbus modbus)
        {
            // BlBrightness and LCDTimeOut are uint here, but the device record takes ushort. The
            // cast keeps only the low 16 bits, so a timeout of 70000 is sent as 4464.
            modbus.SetDispSet(new DisplaySet { BlValue = (ushort)BlBrightness, Rotate = LCDRotate, DimEnable = LCDDim, DimTimeout = (ushort)LCDTimeOut });
        }
    }
}
