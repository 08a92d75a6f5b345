/*
 * Window that lists detected devices and lets the user pick one by double-clicking; the chosen
 * device's address and port are left in the public IpAddress and Port fields. Creating the window
 * sets a new EthernetSearchModel as data context, which starts a search at once.
 */
using DevExpress.Xpf.Grid;
using Network.ViewModel;
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Core;

namespace Network.View
{
    /// <summary>
    /// Interaction logic for EthernetSearchView.xaml
    /// </summary>
    public partial class EthernetSearchView : DevExpress.Xpf.Core.ThemedWindow
    {
        public IPAddress IpAddress;
        public UInt16 Port;

        public EthernetSearchView(Theme selectedTheme)
        {
            InitializeComponent();
            ThemeManager.SetTheme(this, selectedTheme);
            DataContext = new Network.Model.EthernetSearchModel();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The window closes on every double-click through finally, even with no selection or a
        /// full device. IpAddress and Port are set only for states that allow another connection;
        /// otherwise they keep their earlier values, null and 0 by default.
        /// </summary>
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            try
            {
                DetectedDeviceVM dev = gcDevices.SelectedItem as DetectedDeviceVM;
                if (dev == null)
                {
                    return;
                }
                if ((dev.state == "offline") || (dev.state == "1 of 2 connected") )
                {
                    Port = dev.Port;
                    IpAddress = IPAddress.Parse(dev.IpAddress);
                }
                else
                {
                    MessageBox.Show("Maximum numbers of connections to selected device reached.\nNo further connections possible!");
                }
            }
            finally
            {
                this.Close();
            }
        }

    }
}
