/*
 * Checks two lookups that need no device: the SensorType signature table in both directions, and
 * the parsing of a raw device-search reply into DeviceDetection.Device, including a reply too
 * short to hold the port.
 */
using System;
using System.Net;
using Network;
using SensorData;
using Xunit;

namespace SensorServiceSoftware.Tests
{
    public class SensorTypeTests
    {
        [Fact]
        public void ListedSignatureGivesTypeNameCpuFamilyAndBack()
        {
            // A listed signature maps to its eType, name, CPU type and family, and
            // GetCodeSignature maps an eType back to its signature.
            Assert.Equal(eType.FA510, SensorType.GetType(0x704D5241));
            Assert.Equal("FA510", SensorType.GetTypeName(0x704D5241));
            // Adding 0xB to the KM PA/A signature gives a separate listed entry with its own name.
            Assert.Equal("KM PA/B", SensorType.GetTypeName(0x71482185 + 0xB));
            Assert.Equal(eCpuType.STM32L431, SensorType.GetCpuType(0x71482220));
            Assert.Equal(eFamily.OC, SensorType.GetFamily(0x71482220));
            Assert.Equal(0x71482200u, SensorType.GetCodeSignature(eType.FO510));
        }

        [Fact]
        public void UnlistedSignatureIsUnknownForNameButThrowsForCpuFamilyAndSignature()
        {
            // Unlisted input is handled two ways: GetType and GetTypeName fall back to unknown and
            // "Unknown", while the CPU, family and signature lookups throw.
            Assert.Equal(eType.unknown, SensorType.GetType(0x12345678));
            Assert.Equal("Unknown", SensorType.GetTypeName(0x12345678));
            Assert.Throws<InvalidOperationException>(() => SensorType.GetCpuType(0x12345678));
            Assert.Throws<InvalidOperationException>(() => SensorType.GetFamily(0x12345678));
            Assert.Throws<InvalidOperationException>(() => SensorType.GetCodeSignature(eType.unknown));
        }
    }

    public class DeviceReplyTests
    {
        [Fact]
        public void SearchReplyIsParsed()
        {
            // The reply is 23 bytes: MAC at offsets 4 to 9, device type at 14, active connections
            // at 16, port at 21 and 22, and the rest zero.
            byte[] reply = new byte[23];
            new byte[] { 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E }.CopyTo(reply, 4);
            reply[14] = (byte)eDeviceType.FA5xx;
            reply[16] = 2;
            reply[21] = 0x01; reply[22] = 0xF6;   // 502, most significant byte first

            var device = new DeviceDetection.Device(IPAddress.Loopback, reply);

            // ByteArrayToString gives lowercase hex with no separators.
            Assert.Equal("001a2b3c4d5e", DeviceDetection.Device.ByteArrayToString(device.MacAddress));
            Assert.Equal(502, device.Port);
            Assert.Equal("FA5xx", device.DeviceType);
            Assert.Equal(2, device.ActiveConnections);
            // A device type byte outside eDeviceType is reported as its decimal number.
            reply[14] = 99;
            Assert.Equal("99", new DeviceDetection.Device(IPAddress.Loopback, reply).DeviceType);
        }

        [Fact]
        public void ReplyTooShortToParseThrows()
        {
            // 22 bytes is one short of the port field at 21 and 22, and must be refused with an
            // ArgumentException or a subtype of it.
            Assert.ThrowsAny<ArgumentException>(() => new DeviceDetection.Device(IPAddress.Loopback, new byte[22]));
        }
    }
}
