/*
 * Groups the settings needed to open a Modbus connection into one control, exposing them as
 * dependency properties for a parent to bind. Two commands, one to connect and one to search, come
 * from outside, and the control only passes them on to its markup. Serial settings arrive as a
 * single view model, and network settings arrive as address bytes and a port. Flags choose between
 * the RTU and TCP modes, enable TCP, and request default settings. The code-behind does no work
 * beyond loading the markup, so every link between these values lives in the bindings.
 */
using CsControlsLib.Data;
using CsControlsLib.ViewModel;
using MvvmFoundation.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace CsControlsLib
{
    /// <summary>
    /// Interaction logic for ModbusConnection.xaml
    /// </summary>

    public partial class ModbusConnection : UserControl
    {
        /// <summary>
        /// Both commands default to null, so nothing runs from this control until the owner
        /// supplies them.
        /// </summary>
        public static readonly DependencyProperty ConnectCommandProperty =
            DependencyProperty.Register("ConnectCommand", typeof(RelayCommand), typeof(ModbusConnection), new PropertyMetadata(null));

        public static readonly DependencyProperty SearchCommandProperty =
           DependencyProperty.Register("SearchCommand", typeof(RelayCommand), typeof(ModbusConnection), new PropertyMetadata(null));

        /// <summary>
        /// Starts at the enum's zero value until the owner sets it.
        /// </summary>
        public static readonly DependencyProperty ConnectionStatusProperty =
          DependencyProperty.Register("ConnectionStatus", typeof(eConnectionStatus), typeof(ModbusConnection), new PropertyMetadata(default(eConnectionStatus)));


        /// <summary>
        /// The identifier is held as text with a null default, and no parsing or range check
        /// happens here.
        /// </summary>
        public static readonly DependencyProperty ModbusIdProperty =
          DependencyProperty.Register("ModbusId", typeof(string), typeof(ModbusConnection), new PropertyMetadata(null));

        /// <summary>
        /// One view model object carries all the serial settings, so the owner passes the whole
        /// object rather than separate values.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty =
          DependencyProperty.Register("Settings", typeof(SerialPortSettingsViewModel), typeof(ModbusConnection), new PropertyMetadata(null));

        /// <summary>
        /// Null until set; the array length is not checked.
        /// </summary>
        public static readonly DependencyProperty IpAddressBytesProperty =
          DependencyProperty.Register("IpAddressBytes", typeof(byte[]), typeof(ModbusConnection), new PropertyMetadata(null));

        /// <summary>
        /// Cast to ushort so the default matches the registered type, which WPF requires.
        /// </summary>
        public static readonly DependencyProperty PortProperty =
          DependencyProperty.Register("Port", typeof(ushort), typeof(ModbusConnection), new PropertyMetadata((ushort)0));

        /// <summary>
        /// The RTU and TCP flags are separate booleans that both start false; nothing in this class
        /// keeps them exclusive, so both or neither may be true.
        /// </summary>
        public static readonly DependencyProperty IsModbusRtuCheckedProperty =
         DependencyProperty.Register("IsModbusRtuChecked", typeof(bool), typeof(ModbusConnection), new PropertyMetadata(false));

        public static readonly DependencyProperty IsModbusTcpCheckedProperty =
         DependencyProperty.Register("IsModbusTcpChecked", typeof(bool), typeof(ModbusConnection), new PropertyMetadata(false));

        /// <summary>
        /// Starts false; its meaning depends only on what the markup and the owner bind to it.
        /// </summary>
        public static readonly DependencyProperty UseDefaultSettingsProperty =
         DependencyProperty.Register("UseDefaultSettings", typeof(bool), typeof(ModbusConnection), new PropertyMetadata(false));

        /// <summary>
        /// Starts false, so TCP is unavailable until the owner sets it true.
        /// </summary>
        public static readonly DependencyProperty IsModbusTcpEnabledProperty =
         DependencyProperty.Register("IsModbusTcpEnabled", typeof(bool), typeof(ModbusConnection), new PropertyMetadata(false));

        public ModbusConnection()
        {
            InitializeComponent();
        }

        public RelayCommand ConnectCommand
        {
            get { return (RelayCommand)GetValue(ConnectCommandProperty); }
            set { SetValue(ConnectCommandProperty, value); }
        }

        public RelayCommand SearchCommand
        {
            get { return (RelayCommand)GetValue(SearchCommandProperty); }
            set { SetValue(SearchCommandProperty, value); }
        }

        public eConnectionStatus ConnectionStatus
        {
            get { return (eConnectionStatus)GetValue(ConnectionStatusProperty); }
            set { SetValue(ConnectionStatusProperty, value); }
        }

        public string ModbusId
        {
            get { return (string)GetValue(ModbusIdProperty); }
            set { SetValue(ModbusIdProperty, value); }
        }

        public SerialPortSettingsViewModel Settings
        {
            get { return (SerialPortSettingsViewModel)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }

        public byte[] IpAddressBytes
        {
            get { return (byte[])GetValue(IpAddressBytesProperty); }
            set { SetValue(IpAddressBytesProperty, value); }
        }

        public ushort Port
        {
            get { return (ushort)GetValue(PortProperty); }
            set { SetValue(PortProperty, value); }
        }


        public bool IsModbusRtuChecked
        {
            get { return (bool)GetValue(IsModbusRtuCheckedProperty); }
            set { SetValue(IsModbusRtuCheckedProperty, value); }
        }

        public bool IsModbusTcpChecked
        {
            get { return (bool)GetValue(IsModbusTcpCheckedProperty); }
            set { SetValue(IsModbusTcpCheckedProperty, value); }
        }


        public bool UseDefaultSettings
        {
            get { return (bool)GetValue(UseDefaultSettingsProperty); }
            set { SetValue(UseDefaultSettingsProperty, value); }
        }

        public bool IsModbusTcpEnabled
        {
            get { return (bool)GetValue(IsModbusTcpEnabledProperty); }
            set { SetValue(IsModbusTcpEnabledProperty, value); }
        }
    }
}
