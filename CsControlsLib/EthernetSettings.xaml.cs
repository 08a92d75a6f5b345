/*
 * Control for network connection settings that exposes an IP address, a port, a connection status,
 * a visibility flag and a search command as dependency properties. It holds no logic beyond
 * loading its markup, so the values only move between the owner's bindings and the markup's
 * bindings. None of the properties validates or converts what it is given.
 */
using CsControlsLib.Data;
using MvvmFoundation.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace CsControlsLib
{
    /// <summary>
    /// Interaction logic for EthernetSettings.xaml
    /// </summary>
    public partial class EthernetSettings : UserControl
    {
        /// <summary>
        /// Stored as a raw byte array with a null default; no length or content is checked here, so
        /// any array size is accepted.
        /// </summary>
        public static readonly DependencyProperty IpAddressBytesProperty =
          DependencyProperty.Register("IpAddressBytes", typeof(byte[]), typeof(EthernetSettings), new PropertyMetadata(null));

        /// <summary>
        /// The default is cast to ushort because WPF requires the metadata default to match the
        /// registered type, and a plain 0 would box as int and be rejected at registration. The
        /// port range is therefore 0 to 65535.
        /// </summary>
        public static readonly DependencyProperty PortProperty =
          DependencyProperty.Register("Port", typeof(ushort), typeof(EthernetSettings), new PropertyMetadata((ushort)0));

        public static readonly DependencyProperty ConnectionStatusProperty =
          DependencyProperty.Register("ConnectionStatus", typeof(eConnectionStatus), typeof(EthernetSettings), new PropertyMetadata(default(eConnectionStatus)));

        /// <summary>
        /// Registered on this control as its own property, separate from the read-only IsVisible
        /// that UIElement defines; it has an effect only through whatever binds to it.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty =
          DependencyProperty.Register("IsVisible", typeof(bool), typeof(EthernetSettings), new PropertyMetadata(false));

        public static readonly DependencyProperty SearchCommandProperty =
          DependencyProperty.Register("SearchCommand", typeof(RelayCommand), typeof(EthernetSettings), new PropertyMetadata(null));

        public EthernetSettings()
        {
            InitializeComponent();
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

        public eConnectionStatus ConnectionStatus
        {
            get { return (eConnectionStatus)GetValue(ConnectionStatusProperty); }
            set { SetValue(ConnectionStatusProperty, value); }
        }

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        public RelayCommand SearchCommand
        {
            get { return (RelayCommand)GetValue(SearchCommandProperty); }
            set { SetValue(SearchCommandProperty, value); }
        }
    }
}
