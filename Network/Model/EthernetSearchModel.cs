/*
 * Backs the device search window by running a network search on construction and again through
 * SearchDevicesCommand, turning each found device into a DetectedDeviceVM in an observable list
 * for binding. DetectDevices clears the list and calls DeviceDetection with a one-second timeout
 * and no type filter. It formats each MAC address and connection state and appends the rows in
 * reply order. While a search runs, IsSearchDevicesAble is false, so the command reports that it
 * cannot execute; the finally block restores it even when the search throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MvvmFoundation.Wpf;
using System.Text;
using System.Windows;
using Network.ViewModel;
using MvvM_Helpers;



namespace Network.Model
{
    public class EthernetSearchModel : ObservableObject
    {
        ObservableCollection<DetectedDeviceVM> _detectedDevicesList = new ObservableCollection<DetectedDeviceVM>();
        RelayCommand _SearchDevicesCommand;
        bool IsSearchDevicesAble = true;

        

        #region Constructor

        public EthernetSearchModel()
        {
            DetectDevices();
        }
        #endregion


        #region properties

        /// <summary>
        /// The search changes the existing collection with Clear and Add, so bindings see item
        /// changes. The setter replaces the whole collection and raises a change for the property
        /// itself.
        /// </summary>
        public ObservableCollection<DetectedDeviceVM> DetectedDevicesList
        {
            get { return _detectedDevicesList; }
            set
            {
                _detectedDevicesList = value;

                RaisePropertyChanged("DetectedDevicesList");
            }
        }

        /// <summary>
        /// Maps the active-connection byte to the text shown in the list: 2 gives "1 of 2
        /// connected", 3 gives "2 of 2 connected", and any other value, including 0 and 1, gives
        /// "offline". The view decides whether a device can be picked by comparing these exact
        /// strings, so both must change together.
        /// </summary>
        private string CheckState(byte connection)
        {
            switch (connection)
            {
                case 2:
                    return "1 of 2 connected";
                case 3:
                    return "2 of 2 connected";
                default:
                    return "offline";
            }
        }

        /// <summary>
        /// Same hex formatting as Device.ByteArrayToString: two lowercase digits per byte, no
        /// separators.
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
            {
                hex.AppendFormat("{0:x2}", b);
            }
            return hex.ToString();
        }

        #endregion


        public void DetectDevices()
        {
            using (new WaitCursor())
            {
                IsSearchDevicesAble = false;
                DetectedDevicesList.Clear();

                try
                {
                    DeviceDetection objDeviceDetection = new DeviceDetection();
                    List<eDeviceType> filter = new List<eDeviceType>();
                    // The empty filter keeps every device type, and 1000 ms is the wait for each
                    // next reply.
                    List<DeviceDetection.Device> foundDevices = objDeviceDetection.DetectDevices(1000, filter);

                    // Numbering starts at 1 and follows the order in which replies arrived.
                    int seqNumber = 1;
                    foreach (DeviceDetection.Device foundDevice in foundDevices)
                    {
                        DetectedDeviceVM objDetectedDeviceVM = new DetectedDeviceVM();
                        objDetectedDeviceVM.SequenceNumber = seqNumber++;
                        objDetectedDeviceVM.IpAddress = foundDevice.IpAddress.ToString();
                        // Expects six MAC bytes and formats them as uppercase hex pairs joined by
                        // hyphens, e.g. "00-1A-2B-3C-4D-5E".
                        objDetectedDeviceVM.MacAddress = String.Format("{0:X2}-{1:X2}-{2:X2}-{3:X2}-{4:X2}-{5:X2}",
                                                 foundDevice.MacAddress[0],
                                                 foundDevice.MacAddress[1],
                                                 foundDevice.MacAddress[2],
                                                 foundDevice.MacAddress[3],
                                                 foundDevice.MacAddress[4],
                                                 foundDevice.MacAddress[5]);
                        objDetectedDeviceVM.Type = foundDevice.DeviceType;
                        objDetectedDeviceVM.Port = foundDevice.Port;
                        objDetectedDeviceVM.Location = foundDevice.Location;
                        objDetectedDeviceVM.state = CheckState(foundDevice.ActiveConnections);
                        DetectedDevicesList.Add(objDetectedDeviceVM);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure during the search or while building rows is shown to the user,
                    // and rows added before it stay in the list.
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    IsSearchDevicesAble = true;
                }
            }
        }

        #region command
        /// <summary>
        /// The command is created on first access and reused; its can-execute check reads
        /// IsSearchDevicesAble.
        /// </summary>
        public RelayCommand SearchDevicesCommand
        {
            get
            {
                if (_SearchDevicesCommand == null)
                {
                    _SearchDevicesCommand = new RelayCommand(() => SearchDevices(),
                        () => CanSearchDevices());
                }
                return _SearchDevicesCommand;
            }
        }

        bool CanSearchDevices()
        {
            return IsSearchDevicesAble;
        }

        void SearchDevices()
        {
            DetectDevices();
        }
        #endregion
    }
}
