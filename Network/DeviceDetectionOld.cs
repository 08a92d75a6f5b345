/*
 * Finds devices on the local network by sending one UDP search request and collecting every reply
 * until the receive timeout expires. DetectDevices sends the request, turns each reply datagram
 * into a Device by reading fixed byte offsets, and keeps only the listed device types when a
 * filter is given. It then closes its socket and asks each kept device for its location in a
 * separate UDP exchange. The static SearchAddress is shared by all instances and must be set
 * before DetectDevices is called to send the search somewhere other than broadcast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;

namespace Network
{
    /// <summary>
    /// These byte values are compared with the type byte in a device reply. A value with no member
    /// here still casts, and ToString then gives its number, e.g. 7 gives "7".
    /// </summary>
    public enum eDeviceType : byte
    {
        None = 0,
        DS500 = 200,
        DS400 = 201,
        VA5xx = 202,
        DS450 = 203,
        DS550 = 204,
        FA5xx = 205
    }


    public class DeviceDetection
    {
        private const Int32 PORT_NUMBER = 8800;

        /// <summary>
        /// Where the search request goes: the broadcast address unless set.
        /// </summary>
        public static IPAddress SearchAddress = IPAddress.Broadcast;

        /// <summary>
        /// timeoutms limits each wait for the next reply, not the whole search, so every reply
        /// restarts the wait and the call returns no sooner than timeoutms after the last one. Each
        /// kept device then adds up to 100 ms for its location query. An empty filter keeps every
        /// reply.
        /// </summary>
        public List<Device> DetectDevices(int timeoutms, List<eDeviceType> filter)
        {
            List<Device> FoundDevices = new List<Device>();

            byte[] request = { 0xA1, 0x15, 0x02, 0x00, 0x00, 0xFF };    // search request

            UdpClient UDPclient = new UdpClient();
            IPEndPoint ep = new IPEndPoint(SearchAddress, PORT_NUMBER);
            UDPclient.Send(request, request.Length, ep);
            UDPclient.Client.ReceiveTimeout = timeoutms;                // avoid infinite blocking of Receive()

            IPEndPoint remoteEP = new IPEndPoint(IPAddress.Any, PORT_NUMBER);   // start catching answers
            
            try
            {
                // The loop has no normal exit. Receive throwing on timeout, or a reply too short
                // for the Device parsers, lands in the catch and ends collection with whatever was
                // gathered so far.
                while (true)
                {
                    Byte[] receiveBytes = UDPclient.Receive(ref remoteEP);
                    // Receive overwrites remoteEP with the sender, so each Device gets the address
                    // of the device that answered.
                    Device foundDevice = new Device(remoteEP.Address, receiveBytes);
                    if (filter.Count > 0)
                    {
                        if (filter.Contains((eDeviceType)foundDevice.DeviceTypeValue))
                        {
                            FoundDevices.Add(foundDevice);
                        }
                    }
                    else
                    {
                        FoundDevices.Add(foundDevice);
                    }
                }
            }
            catch
            {
                // ignored
            }
            UDPclient.Close();

            // Locations are queried one device at a time after the search socket is closed, each
            // on its own socket.
            foreach (Device device in FoundDevices)
            {
                device.GetLocation(100);
            }

            return FoundDevices;
        }

        public class Device
        {
            public IPAddress IpAddress;
            public byte[] MacAddress;
            public ushort Port;
            public string DeviceType;
            public byte DeviceTypeValue;
            public string Location;
            public byte[] Data;
            public byte ActiveConnections;

            /// <summary>
            /// data must hold at least 23 bytes, since the port is read from offsets 21 and 22; a
            /// shorter array makes Array.Copy throw.
            /// </summary>
            public Device(IPAddress ip, byte[] data)
            {
                IpAddress = ip;
                MacAddress = GetMacAddress(data);
                Port = GetPort(data);
                DeviceTypeValue = GetDeviceTypeValue(data);
                DeviceType = ((eDeviceType)DeviceTypeValue).ToString();
                ActiveConnections = GetActiveConnections(data);
                Data = data;    // store all data for future use - this creates possibility to display all data not only those parsed
            }

            /// <summary>
            /// Takes bytes 21 and 22 with the first as the high byte. Reversing them before
            /// BitConverter suits a little-endian machine, so {0x22, 0xB0} gives 0x22B0 = 8880.
            /// </summary>
            private ushort GetPort(byte[] data)
            {  // This is not optimal, but does the job
                byte[] Port = ArrayExtract(data, 21, 2);
                Array.Reverse(Port, 0, 2);
                return BitConverter.ToUInt16(Port, 0);
            }

            /// <summary>
            /// Six bytes starting at offset 4, copied into a new array.
            /// </summary>
            private byte[] GetMacAddress(byte[] data)
            {
                return ArrayExtract(data, 4, 6);
            }

            private byte GetDeviceTypeValue(byte[] data)
            {
                return ArrayExtract(data, 14, 1)[0];
            }

            private byte GetActiveConnections(byte[] data)
            {
                return ArrayExtract(data, 16, 1)[0];
            }

            private byte[] ArrayExtract(Array sourceArray, int sourceIndex, int length)
            {
                byte[] newArray = new byte[length];
                Array.Copy(sourceArray, sourceIndex, newArray, 0, length);
                return newArray;
            }

            /// <summary>
            /// Writes two lowercase hex digits per byte with no separator, e.g. {0x0A, 0xFF} gives
            /// "0aff"; an empty array gives an empty string.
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

            public void GetLocation(int timeoutms)
            {
                Location = GetLocation(IpAddress, Port, timeoutms);
            }

            /// <summary>
            /// Sends the first five bytes of the request buffer and waits for one reply datagram.
            /// The reply is decoded with the system default encoding and stripped of NUL characters
            /// to become the location. An empty result becomes "?", while a timeout or socket error
            /// gives a single space.
            /// </summary>
            private string GetLocation(IPAddress ip, ushort port, int timeoutms)
            {
                string Location = "";
                // The payload
                byte[] request = new byte[16];

                request[0] = 0x4C; // L
                request[1] = 0x4F; // O
                request[2] = 0x43; // C
                request[3] = 0x00; // length
                request[4] = 0xFF; // Get Location request
                
                UdpClient UDPclient = new UdpClient();
                IPEndPoint remoteEP = new IPEndPoint(ip, PORT_NUMBER);      // Port is static ;-)
                try
                {
                    UDPclient.Client.ReceiveTimeout = timeoutms;            // fast timeout when no reply
                    // Connect fixes the remote end, so Send needs no endpoint and Receive accepts
                    // datagrams only from that device.
                    UDPclient.Connect(remoteEP);
                    UDPclient.Send(request, 5);
                    
                    request = UDPclient.Receive(ref remoteEP);      // recycle variable
                    UDPclient.Close();
                    Location =  System.Text.Encoding.Default.GetString(request);
                    Location = Location.Replace("\0", "");
                    if (Location == "")
                    {
                        Location = "?";
                    }
                }
                catch
                {
                    UDPclient.Close();
                    Location =" ";                                                  // field not supported
                }
                return Location;
            }


        }
    }

}
