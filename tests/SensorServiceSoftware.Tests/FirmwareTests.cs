using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using Firmware;
using ModbusLib;
using SensorData;
using SensorStandIn;
using Xunit;

namespace SensorServiceSoftware.Tests
{
    public class FirmwareTests : IDisposable
    {
        private const uint Signature = 0x704D5241; // the stand-in's FA510 code signature
        private readonly string _path = Path.Combine(Path.GetTempPath(), "fw_" + Guid.NewGuid().ToString("N") + ".bin");
        private byte[] _image;

        // The L431 layout of SensorUpdateVM, with small made-up pages for the serial upload.
        private static FirmwareUploadSettings Settings() => new FirmwareUploadSettings
        {
            Baudrate = 115200, WordOrder = eMbWordOrder.ABCD, Pagesize = 256, StartPage = 4,
            ExternalFlashBlocksize = 64 * 1024, HeaderOffset = 128
        };

        public FirmwareTests()
        {
            WriteImage(700, 128);
        }

        /// <summary>
        /// An image with its header at the offset (length, crc, signature, version 3.10, pack date,
        /// names), the crc field chosen so that the file's 32-bit word sum is zero.
        /// </summary>
        private void WriteImage(int length, int header)
        {
            _image = new byte[length];
            for (int i = 0; i < _image.Length; i++) _image[i] = (byte)(i * 7 + 3);
            Array.Clear(_image, header, 116);
            BitConverter.GetBytes((uint)_image.Length).CopyTo(_image, header);
            BitConverter.GetBytes(Signature).CopyTo(_image, header + 8);
            BitConverter.GetBytes(0x0003000Au).CopyTo(_image, header + 12);
            BitConverter.GetBytes(86400u).CopyTo(_image, header + 16);
            "FA5xx App V3.10a"u8.ToArray().CopyTo(_image, header + 20);
            uint sum = 0;
            for (int i = 0; i < _image.Length; i += 4) sum += BitConverter.ToUInt32(_image, i);
            BitConverter.GetBytes(0u - sum).CopyTo(_image, header + 4);
            File.WriteAllBytes(_path, _image);
        }

        public void Dispose() => File.Delete(_path);

        private ushort Word(int index) => (ushort)(_image[index] << 8 | _image[index + 1]);

        [Fact]
        public void ProgramFileReadsHeaderAndCheckFirmwareMatchesSignature()
        {
            var program = new ProgramFile();
            program.Read(_path, 128);
            Assert.Equal(Signature, program.Header.CodeSignature);
            Assert.Equal("3.10", program.Header.CodeVersionString);
            Assert.Equal("FA5xx App V3.10a", program.Header.ProjectName); // fills its 16 bytes, no NUL
            Assert.Equal(new DateTime(1970, 1, 2), program.Header.PackDateW);

            var upload = new FirmwareUploadEthernet(null, Settings());
            upload.CheckFirmware(_path, Signature);
            Assert.Throws<InvalidFlashFileException>(() => upload.CheckFirmware(_path, 0x71482220));

            _image[600] ^= 1;
            File.WriteAllBytes(_path, _image);
            Assert.Contains("crc", Assert.Throws<InvalidFlashFileException>(() => program.Read(_path, 128)).Message);
        }

        private static List<object> Watch(FirmwareUpload upload, List<int> progress, List<int> sectors)
        {
            var results = new List<object>();
            upload.ReportUploadProgress += progress.Add;
            upload.ReportUpdateSectorPos += sectors.Add;
            upload.ReportUploadResult += res => results.Add(res);
            upload.ReportUpdateException += ex => results.Add(ex);
            return results;
        }

        [Fact]
        public void EthernetUploadErasesAndWritesExternalFlash()
        {
            using var sensor = new StandInSensor();
            using var modbus = new CsModbus("127.0.0.1", (ushort)sensor.StartTcp());
            modbus.Connect(false);
            var upload = new FirmwareUploadEthernet(modbus, Settings());
            var progress = new List<int>();
            var sectors = new List<int>();
            var results = Watch(upload, progress, sectors);

            upload.Upload(_path);

            Assert.Equal(new object[] { true }, results);
            // 700 bytes go out in three 240-byte blocks (the last padded); one 64 KiB erase at 0.
            Assert.Equal(new[] { 0, 240, 480 }, sectors);
            // then it waits for the restart: the device stays reachable, so the full 30 s
            Assert.Equal(100, progress[^1]);
            Assert.Equal(0u, sensor.ReadU32(3498));
            Assert.Equal(480u, sensor.ReadU32(3500));
            Assert.Equal(Word(480), sensor.Registers[3502]);
            Assert.Equal(0, sensor.Registers[3502 + 119]);
        }

        private static CsModbus ConnectRtu(StandInSensor sensor, out SerialPort port)
        {
            port = new SerialPort(sensor.StartRtu(), 19200);
            var modbus = new CsModbus(port, 1);
            modbus.Connect(false);
            return modbus;
        }

        [Fact]
        public void SerialUploadWritesPagesOverRtu()
        {
            using var sensor = new StandInSensor();
            using var modbus = ConnectRtu(sensor, out SerialPort port);
            var upload = new FirmwareUploadSerial(modbus, port, Settings());
            var progress = new List<int>();
            var sectors = new List<int>();
            var results = Watch(upload, progress, sectors);
            // The bootloader answers high word first (settings' ABCD): the register memory holds
            // its code signature that way.
            sensor.SetWordOrder(StandInSensor.ABCD);
            sensor.WriteU32(65000, Signature);

            upload.Upload(_path);

            Assert.Equal(new object[] { true }, results);
            // Pages 4 and 5 in full, then page 6 with the last 188 bytes; erase of 3 pages from
            // byte address 4 * 256.
            Assert.Equal(new[] { 3, 4, 5 }, sectors);
            Assert.True(progress[^1] >= 100);
            Assert.Equal(new ushort[] { 1024, 3 }, sensor.Registers[61000..61002]);
            Assert.Equal(6, sensor.Registers[61010]);
            Assert.Equal(6, sensor.Registers[61030]);
            // The last page goes out as 123 registers, then 5 (all padding) over the first 5.
            Assert.Equal(Word(512 + 10), sensor.Registers[61025]);
            Assert.Equal(0, sensor.Registers[61020]);
            Assert.True(port.IsOpen && port.BaudRate == 19200);

            // The caller's timeouts hold while the pages go out, and the old ones come back.
            var before = (modbus.Interface.GetReadTimeout(), modbus.Interface.GetWriteTimeout());
            var during = new List<(int, int)>();
            upload.ReportUpdateSectorPos += _ => during.Add((modbus.Interface.GetReadTimeout(), modbus.Interface.GetWriteTimeout()));
            upload.Upload(_path, 2500, 3000);
            Assert.Equal(new[] { (2500, 3000), (2500, 3000), (2500, 3000) }, during);
            Assert.Equal(before, (modbus.Interface.GetReadTimeout(), modbus.Interface.GetWriteTimeout()));
        }

        [Fact]
        public void L151UploadOfTheFa510SendsItsSectorsOverRtu()
        {
            using var sensor = new StandInSensor();
            using var modbus = ConnectRtu(sensor, out SerialPort port);
            Assert.Equal(eCpuType.STM32L151, SensorType.GetCpuType(modbus.GetCodeSignatureApp()));
            // SensorUpdateVM.GetUploadSettings for an STM32L151; its signature sits at 260.
            var upload = new FirmwareUploadSerialL151(modbus, port, new FirmwareUploadSettings { WordOrder = eMbWordOrder.ABCD, HeaderOffset = 252 });
            WriteImage(4096 + 4000, 252);
            upload.CheckFirmware(_path, Signature);
            var sectors = new List<int>();
            var results = Watch(upload, new List<int>(), sectors);

            upload.Upload(_path);

            Assert.Equal(new object[] { true }, results);
            Assert.Equal(new[] { 1, 2 }, sectors);
            // 32 pages announced; sector 3 (the 4000 bytes, padded) went last, in 246-byte blocks.
            Assert.Equal(new ushort[] { 32, 3, 3 }, new[] { sensor.Registers[61000], sensor.Registers[61010], sensor.Registers[61030] });
            Assert.Equal((Word(8032), Word(8094), 0), (sensor.Registers[61020], sensor.Registers[61051], sensor.Registers[61052]));
            Assert.Equal(Word(4096 + 3690 + 160), sensor.Registers[61100]);
        }

        [Fact]
        public void BootloaderFileIsErasedAndFlashedInBlocksFromTheBootAddress()
        {
            using var sensor = new StandInSensor();
            using var modbus = ConnectRtu(sensor, out SerialPort port);
            string boot = Path.Combine(Path.GetDirectoryName(_path), "BOOT_" + Path.GetFileName(_path));
            File.Move(_path, boot);
            var upload = new FirmwareUploadSerial(modbus, port, Settings());
            var results = Watch(upload, new List<int>(), new List<int>());

            upload.Upload(boot);
            File.Delete(boot);

            Assert.Equal(new object[] { true }, results);
            Assert.Equal(new ushort[] { 0x454E, 0x4F50 }, sensor.Registers[60496..60498]);
            // 700 bytes in three 240-byte blocks: the last one at 0x08000000 + 480, padded.
            Assert.Equal(0x080001E0u, sensor.ReadU32(CsModbus.MOD_ADR_Write_FLASH));
            Assert.Equal((Word(480), Word(698), 0), (sensor.Registers[61070], sensor.Registers[61070 + 109], sensor.Registers[61070 + 110]));
        }
    }
}
