/*
 * Holds a device's network configuration: the DHCP flag, the MAC address and the IP, gateway,
 * subnet mask and DNS addresses.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace ModbusLib
{
	public struct IpSettings
	{
		public bool Dhcp;
		public PhysicalAddress MacAddress;
		public IPAddress IpAddress;
		public IPAddress StdGateway;
		public IPAddress SubnetMask;
		public IPAddress DnsServer;
	}
}
