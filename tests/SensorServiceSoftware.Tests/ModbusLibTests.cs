/*
 * Tests CsModbus, ModbusStreamWriter/Reader and DeviceDetection against a StandInSensor serving
 * Modbus TCP, RTU on a serial port, and UDP search on loopback. Each test creates and disposes its
 * own sensor. It connects either through ConnectTcp or by building an RTU client on the port name
 * that StartRtu returns. The checks cover both word orders, reconnecting after the device
 * restarts, the value-plus-check layout of protected writes, exception replies, a semaphore shared
 * by two clients, and timeouts.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ModbusLib;
using Network;
using NModbus;
using SensorData;
using SensorStandIn;
using Xunit;

namespace SensorServiceSoftware.Tests
{
    /// <summary>UDP port 8800 (device search) is served by one stand-in at a time.</summary>
    [CollectionDefinition("UDP 8800")]
    public class Udp8800Collection
    {
    }

    /// <summary>CsModbus as the program uses it, against the sensor stand-in.</summary>
    public class ModbusLibTests
    {
        /// <summary>
        /// This is a whole date with no time of day. It is used for the production-date register
        /// and the stream round trip, and both expect it back unchanged.
        /// </summary>
        private static readonly DateTime ProductionDate = new DateTime(2021, 3, 15);

        /// <summary>
        /// StartTcp returns the port the sensor listens on. Connect(false) skips the setup writes
        /// that the RTU test shows Connect(true, id) making.
        /// </summary>
        private static CsModbus ConnectTcp(StandInSensor sensor)
        {
            var modbus = new CsModbus("127.0.0.1", (ushort)sensor.StartTcp());
            modbus.Connect(false);
            return modbus;
        }

        [Theory]
        [InlineData(eMbWordOrder.ABCD)]
        [InlineData(eMbWordOrder.CDAB)]
        public void TcpReadsAndWritesInTheWordOrderOfTheDevice(eMbWordOrder order)
        {
            using var sensor = new StandInSensor();
            // The sensor's word order decides how 32-bit values split over two registers. The
            // client is expected to learn it on connect, as WordOrder shows below.
            sensor.SetWordOrder((ushort)order);
            sensor.WriteU32(CsModbus.MOD_ADR_SERIAL, 21050123);
            // 0x0001000C holds 1 in the high word and 12 in the low word, reported as "1.12".
            sensor.WriteU32(CsModbus.MOD_ADR_SW_VERSION, 0x0001000C);
            sensor.WriteU32(CsModbus.MOD_ADR_PRODUCTION_DATE, (uint)CsModbus.ToUnixtime(ProductionDate));
            sensor.WriteFloat(1004, 45.2f);
            using var modbus = ConnectTcp(sensor);

            Assert.Equal(order, modbus.WordOrder);
            Assert.Equal("21050123", modbus.getSerial());
            Assert.Equal("1.12", modbus.getSwVersion());
            Assert.Equal(ProductionDate, modbus.getProductionDate());
            Assert.Equal(45.2f, modbus.getFloat(1004));

            // 0x12345678 is written as U32. With ABCD the high word 0x1234 goes to the first
            // register, and with CDAB the low word 0x5678 does.
            modbus.setU32(CsModbus.MOD_ADR_ETH_MBTCPPort, 0x12345678);
            bool highFirst = order == eMbWordOrder.ABCD;
            Assert.Equal(highFirst ? 0x1234 : 0x5678, sensor.Registers[CsModbus.MOD_ADR_ETH_MBTCPPort]);
            Assert.Equal(highFirst ? 0x5678 : 0x1234, sensor.Registers[CsModbus.MOD_ADR_ETH_MBTCPPort + 1]);
            modbus.setFloat(1006, 1.5f);
            Assert.Equal(1.5f, sensor.ReadFloat(1006));
        }

        [Fact]
        public void TcpReconnectsWhenTheDeviceComesBackOnTheSamePort()
        {
            var sensor = new StandInSensor();
            using var modbus = ConnectTcp(sensor);
            // The client outlives the first sensor. A read on the dead connection must fail, and
            // once a new sensor listens on the same TcpPort the next read works without calling
            // Connect again.
            sensor.Dispose();
            Assert.ThrowsAny<Exception>(() => modbus.getU32(0));

            using var restarted = new StandInSensor();
            restarted.StartTcp(sensor.TcpPort);
            // A fresh sensor holds 21050123 at register 0, so this read proves the new connection
            // reached it.
            Assert.Equal(21050123u, modbus.getU32(0));
        }

        [Fact]
        public void FactoryModeAndSecureRegisterWritesCarryValueAndMaskedCheck()
        {
            using var sensor = new StandInSensor();
            using var modbus = ConnectTcp(sensor);
            uint serial = sensor.ReadU32(CsModbus.MOD_ADR_SERIAL);

            // Entering factory mode writes the sensor's own serial, read just before, as the
            // protected value.
            modbus.setFactoryMode();
            AssertSecureWrite(sensor, CsModbus.MOD_ADR_FACTORY, serial);
            modbus.setSerial("12345678");
            AssertSecureWrite(sensor, CsModbus.MOD_ADR_SERIAL_PROD, 12345678);
            // "3.4" becomes 0x00030004, with the major number in the high word and the minor
            // number in the low word.
            modbus.setHwVersion("3.4");
            AssertSecureWrite(sensor, CsModbus.MOD_ADR_HW_VERSION_PROD, 0x00030004);
            modbus.quitFactoryMode();
            // Leaving factory mode writes the bitwise complement of the serial to the same
            // register.
            AssertSecureWrite(sensor, CsModbus.MOD_ADR_FACTORY, ~serial);
        }

        private static void AssertSecureWrite(StandInSensor sensor, ushort adr, uint value)
        {
            // A protected write fills four registers at adr: the value low word first, then a
            // check word pair, also low word first. The check is adr repeated in both 16-bit
            // halves, XORed with 0xAA5555AA and with the value. For example, adr 0x0010 gives the
            // first term 0x00100010.
            uint masked = (uint)((adr << 16) | adr) ^ 0xAA5555AA ^ value;
            Assert.Equal(new ushort[] { (ushort)value, (ushort)(value >> 16), (ushort)masked, (ushort)(masked >> 16) },
                sensor.Registers[adr..(adr + 4)]);
        }

        [Fact]
        public void RtuConnectWithDefaultSettingsSetsConnectionModeAndWritesSlaveId()
        {
            using var sensor = new StandInSensor();
            // This is CsModbus over the SerialPort named by StartRtu at 19200 baud, starting with
            // slave id 1.
            using var modbus = new CsModbus(new SerialPort(sensor.StartRtu(), 19200), 1);

            // Connect(true, 7) is expected to store 7 at register 62002, make the client's
            // Interface use 7, and leave the serial in the factory register pair, low word first.
            modbus.Connect(true, 7);

            Assert.Equal(7, sensor.Registers[62002]);
            Assert.Equal(7, modbus.Interface.GetSlaveId());
            Assert.Equal("QualaNo", sensor.ReadString(0xFFFC, 4));
            Assert.Equal(sensor.ReadU32(CsModbus.MOD_ADR_SERIAL), (uint)(sensor.Registers[CsModbus.MOD_ADR_FACTORY] | sensor.Registers[CsModbus.MOD_ADR_FACTORY + 1] << 16));
            // With no word order set on the sensor, the client reports CDAB.
            Assert.Equal(eMbWordOrder.CDAB, modbus.WordOrder);
            Assert.Equal(0x704D5241u, modbus.GetCodeSignature());
            Assert.Equal("Hall 3", modbus.GetLocation());
            Assert.Equal(21.5f, modbus.getFloat(1000));
        }

        [Fact]
        public void RtuCoilsSingleRegisterAndExceptionReply()
        {
            using var sensor = new StandInSensor();
            using var modbus = new CsModbus(new SerialPort(sensor.StartRtu(), 19200), 1);
            modbus.Connect(false);

            // Coils 10 to 12 get true, false, true, then coil 11 is set alone. Reading four coils
            // from 10 therefore gives true, true, true, false.
            modbus.Interface.WriteMultipleCoils(10, new[] { true, false, true });
            modbus.Interface.WriteSingleCoil(11, true);
            Assert.Equal(new[] { true, true, true, false }, modbus.Interface.ReadCoils(10, 4));
            modbus.Interface.WriteSingleRegister(100, 0xBEEF);
            Assert.Equal(0xBEEF, sensor.Registers[100]);

            // Reading two registers from 65535 runs past the 16-bit address range. The sensor
            // answers with exception code 2, illegal data address in the Modbus standard. A later
            // read on the same client still works.
            var e = Assert.Throws<SlaveException>(() => modbus.Interface.ReadHoldingRegisters(65535, 2));
            Assert.Equal(2, e.SlaveExceptionCode);
            Assert.Equal("21050123", modbus.getSerial());
        }

        [Fact]
        public async Task SecuredVariantsShareOneSemaphoreAndFreeItAfterATimeout()
        {
            using var sensor = new StandInSensor();
            // The semaphore has a single slot shared by both clients, so a TCP request and an RTU
            // request never run at once.
            using var semaphore = new Semaphore(1, 1);
            using var tcp = new CsModbus("127.0.0.1", semaphore, (ushort)sensor.StartTcp());
            using var rtu = new CsModbus(new SerialPort(sensor.StartRtu(), 19200), semaphore, 0);
            tcp.Connect(false);
            rtu.Connect(false);

            // Holding the only slot blocks both reads. After 300 ms they are still unfinished, and
            // releasing the slot lets both complete.
            semaphore.WaitOne();
            var reads = Task.WhenAll(Task.Run(() => tcp.getU32(0)), Task.Run(() => rtu.getU32(0)));
            Assert.NotSame(reads, await Task.WhenAny(reads, Task.Delay(300)));
            semaphore.Release();
            Assert.Equal(new[] { 21050123u, 21050123u }, await reads.WaitAsync(TimeSpan.FromSeconds(5)));

            // With a 200 ms read timeout and the sensor silent, each read throws TimeoutException.
            // The reads afterwards succeed only if each timed-out call gave its slot back.
            tcp.Interface.SetReadTimeout(200);
            rtu.Interface.SetReadTimeout(200);
            sensor.Silent = true;
            Assert.Throws<TimeoutException>(() => tcp.getU32(0));
            Assert.Throws<TimeoutException>(() => rtu.getU32(0));
            sensor.Silent = false;
            Assert.Equal(21050123u, tcp.getU32(0));
            Assert.Equal(21050123u, rtu.getU32(0));
        }

        [Theory]
        [InlineData(eMbWordOrder.ABCD, 0x1234, 0x5678)]
        [InlineData(eMbWordOrder.CDAB, 0x5678, 0x1234)]
        public void StreamWriterAndReaderRoundTrip(eMbWordOrder order, ushort first, ushort second)
        {
            var writer = new ModbusStreamWriter(order);
            writer.Write(0x12345678u);
            writer.Write(-2.25f);
            writer.Write("ABC", 3);
            writer.Write((ushort)42);
            writer.Write(ProductionDate);
            ushort[] buffer = writer.GetBuffer();
            // The U32 takes registers 0 and 1 and the float 2 and 3. "ABC" with size 3 fills 4 to
            // 6 as 0x4142, 0x4300 and 0: two characters per register, first character in the high
            // byte, zero padding.
            Assert.Equal(new[] { first, second }, buffer[0..2]);
            Assert.Equal(new ushort[] { 0x4142, 0x4300, 0 }, buffer[4..7]);

            var reader = new ModbusStreamReader(buffer, order);
            Assert.Equal(0x12345678u, reader.ReadU32());
            Assert.Equal(-2.25f, reader.ReadFloat());
            Assert.Equal("ABC", reader.ReadString(3));
            Assert.Equal(42, reader.ReadU16());
            Assert.Equal(ProductionDate, reader.ReadDateTime());
            // A string longer than its size throws. Assert.Throws demands exactly Exception, not a
            // subclass.
            Assert.Throws<Exception>(() => writer.Write("too long", 3));
        }
    }

    /// <summary>
    /// Tests in the same xUnit collection do not run in parallel, so only one sensor answers on UDP
    /// 8800 at a time.
    /// </summary>
    [Collection("UDP 8800")]
    public class DeviceDetectionStandInTests
    {
        [Fact]
        public void SearchOverLoopbackFindsTheSensorWithPortAndLocation()
        {
            using var sensor = new StandInSensor();
            int port = sensor.StartTcp();
            sensor.StartUdp();
            // SearchAddress is static, so it is aimed at loopback for this test and put back to
            // Broadcast in finally to keep other tests unaffected.
            DeviceDetection.SearchAddress = IPAddress.Loopback;
            try
            {
                // 300 is the wait passed to DetectDevices. The FA5xx filter matches this sensor,
                // while DS500 finds nothing.
                var found = new DeviceDetection().DetectDevices(300, new List<eDeviceType> { eDeviceType.FA5xx });
                var device = Assert.Single(found);
                Assert.Equal(port, device.Port);
                Assert.Equal("FA5xx", device.DeviceType);
                Assert.Equal(sensor.MacAddress, device.MacAddress);
                Assert.Equal("Hall 3", device.Location);

                Assert.Empty(new DeviceDetection().DetectDevices(300, new List<eDeviceType> { eDeviceType.DS500 }));
            }
            finally
            {
                DeviceDetection.SearchAddress = IPAddress.Broadcast;
            }
        }
    }
}
