/*
 * Uploads application firmware over a serial Modbus link. It asks the running device to restart
 * into its bootloader, reopens the port at the bootloader's baud rate and word order, and checks
 * the file's signature against the device. It then erases the target pages and writes each page as
 * its page number, a run of data chunks and a program command. Paths containing BOOT go to the
 * base class bootloader update instead. The port and the CsModbus link belong to the caller, so
 * baud rate, word order and timeouts are changed in place and put back in the finally block on
 * success and on failure.
 */
using System;
using System.Linq;
using System.IO.Ports;
using ModbusLib;
using System.IO;
using System.Threading;

using SensorData;

namespace Firmware
{
    /// <summary>
    /// Uploads over RS-485/serial by switching the port to the bootloader baud rate and word order,
    /// then writing page by page.
    /// </summary>
    public class FirmwareUploadSerial : FirmwareUpload
    {
        /// <summary>
        /// Bootloader command registers: 61000 takes erase start and page count, 61010 the page
        /// number, 61020 data chunks, and 61030 is written with the page number after that page's
        /// data.
        /// </summary>
        private const UInt16 WRITE_DO_RE_BUF_CLR_ADDR = 61000;
        private const UInt16 WRITE_FLASH_ADDR = 61010;
        private const UInt16 WRITE_FLASH_DATA = 61020;
        private const UInt16 WRITE_FLASH_PROG = 61030;

        /// <summary>
        /// Port whose baud rate is switched; it is closed and reopened around each change.
        /// </summary>
        private SerialPort _serialPort;

        /// <summary>
        /// Leaves the link, port and settings unset, and Upload dereferences all three, so uploads
        /// need the other constructor.
        /// </summary>
        public FirmwareUploadSerial()
        {
        }

        public FirmwareUploadSerial(CsModbus modbus, SerialPort serialPort, FirmwareUploadSettings settings)
            : base(modbus, settings)
        {
            _serialPort = serialPort;
        }

        public override void Upload(string filePath, int ReadTOut = 0, int WriteTOut = 0)
        {
            // Stays true unless an exception reaches the catch or the bootloader update reports
            // false.
            bool res = true;

            // Any path containing "BOOT" is treated as a bootloader image instead of application
            // firmware.
            if (!filePath.Contains("BOOT"))
            {
                int n = 0;
                // One-element array because WriteMultipleRegisters takes a register array; it
                // carries the page number sent before the data and again with the program command.
                UInt16[] address = new ushort[1];
                // One buffer reused for every page; cpBytetoUInt16 walks it in chunks of at most
                // 246 bytes, e.g. a 2048-byte page gives eight full chunks and an 80-byte tail.
                byte[] file_sector = new byte[_settings.Pagesize];
                Int64 nSectors;
                int remain;

                // cpBytetoUInt16 adds to NumTxBytes on every call, so it is reset before progress
                // is computed.
                NumTxBytes = 0;
                UInt16[] dataOut;

                int oldBaudrate = _serialPort.BaudRate;
                double factor;
                eMbWordOrder oldWordOrder = _modbus.WordOrder;
                // Timeouts are saved and replaced only when both ReadTOut and WriteTOut are
                // positive; otherwise the read timeout is set to 1000 ms at the end.
                int oldReadTimeout = 0, oldWriteTimeout = 0;

                OnEnterBootloader(true);
                if ((ReadTOut > 0) && (WriteTOut > 0))
                {
                    oldReadTimeout = _modbus.Interface.GetReadTimeout();
                    oldWriteTimeout = _modbus.Interface.GetWriteTimeout();
                }

                try
                {
                    using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // Percent per byte, e.g. a 5000-byte file gives 0.02, so 2460 bytes sent
                        // report 49 %.
                        factor = 1d / fs.Length * 100d;
                        // Full pages and leftover bytes, e.g. 5000 bytes with 2048-byte pages give
                        // 2 pages and 904 remaining.
                        nSectors = (fs.Length / _settings.Pagesize);
                        remain = (int)(fs.Length % _settings.Pagesize);

                        try
                        {
                            // Factory mode is set before the boot command; any exception from
                            // either is dropped and the upload carries on.
                            _modbus.setFactoryMode();
                            resetDeviceToBoot();
                        }
                        catch { }

                        // The port must be closed to change the baud rate.
                        if (_serialPort.IsOpen) { _serialPort.Close(); }

                        if ((ReadTOut > 0) && (WriteTOut > 0))
                        {
                            oldReadTimeout = _modbus.Interface.GetReadTimeout();
                            oldWriteTimeout = _modbus.Interface.GetWriteTimeout();
                            _modbus.Interface.SetReadTimeout(ReadTOut);
                            _modbus.Interface.SetWriteTimeout(WriteTOut);
                        }

                        _modbus.WordOrder = _settings.WordOrder;
                        _serialPort.BaudRate = _settings.Baudrate;
                        _serialPort.Open();

                        // Result is ignored; a device that never answers fails later at the
                        // signature read.
                        TryToConnect(10, 500);
                        // The wait before the signature read is 3 s when caller timeouts are
                        // given, otherwise 1.5 s.
                        if ((ReadTOut > 0) && (WriteTOut > 0))
                        {
                            Thread.Sleep(3000);
                        }
                        else
                        {
                            Thread.Sleep(1500);
                        }

                        // A device that never answered throws here, before any page is erased.
                        CheckFirmware(filePath, _modbus.GetCodeSignature());

                        OnEnterBootloader(false);
                        OnReportFlashErase(true);

                        // E.g. 5000 bytes with 2048-byte pages: 2 full pages plus 1 for the
                        // 904-byte rest gives 3 pages erased from StartPage.
                        UInt16 numberOfPages = (UInt16)nSectors;

                        if (remain > 0)
                        {
                            numberOfPages += 1;
                        }

                        ErasePages((UInt16)_settings.StartPage, numberOfPages);

                        OnReportFlashErase(false);


                        // send firmware ... 
                        for (; n < nSectors; n++)
                        {
                            // Page number is StartPage plus the loop index, cut to 16 bits.
                            address[0] = (UInt16)(n + _settings.StartPage);
                            // Reported position is one below the page number.
                            OnUpdateSectorPos(address[0] - 1);
                            fs.Read(file_sector, 0, _settings.Pagesize);
                            _modbus.Interface.WriteMultipleRegisters(WRITE_FLASH_ADDR, address);
                            Int32 idx = 0;
                            // Ends when cpBytetoUInt16 moves idx to the buffer length; the last
                            // chunk of a page can be shorter than 246 bytes.
                            while (idx < file_sector.Length)
                            {
                                OnUpdateDataBytePos(idx);
                                dataOut = cpBytetoUInt16(file_sector, ref idx);
                                OnUpdateProgress((int)(factor * NumTxBytes));
                                _modbus.Interface.WriteMultipleRegisters(WRITE_FLASH_DATA, dataOut);
                            }
                            // Order per page is page number, all data chunks, then the program
                            // command.
                            _modbus.Interface.WriteMultipleRegisters(WRITE_FLASH_PROG, address);
                        }

                        // write last data blocks
                        if (remain > 0)
                        {
                            // Reports the previous page number, or 0 when the file has no full
                            // page, before address moves on to the partial page.
                            OnUpdateSectorPos(address[0]);
                            address[0] = (UInt16)(nSectors + _settings.StartPage);

                            // Clears the stale previous page so the partial last page is padded
                            // with zeros.
                            for (int i = 0; i < _settings.Pagesize; i++)
                            {
                                file_sector[i] = 0;
                            }

                            fs.Read(file_sector, 0, remain);
                            _modbus.Interface.WriteMultipleRegisters(WRITE_FLASH_ADDR, address);
                            Int32 idx = 0;
                            // The full page buffer is sent, padding included, not just the remain
                            // bytes.
                            while (idx < file_sector.Length)
                            {
                                dataOut = cpBytetoUInt16(file_sector, ref idx);
                                _modbus.Interface.WriteMultipleRegisters(WRITE_FLASH_DATA, dataOut);
                                OnUpdateProgress((int)(factor * NumTxBytes));
                            }
                            _modbus.Interface.WriteMultipleRegisters(WRITE_FLASH_PROG, address);
                        }

                        // Timeouts are restored before the final reset; the finally block sets
                        // them again.
                        if ((ReadTOut > 0) && (WriteTOut > 0))
                        {
                            _modbus.Interface.SetReadTimeout(oldReadTimeout);
                            _modbus.Interface.SetWriteTimeout(oldWriteTimeout);
                        }
                        else
                        {
                            _modbus.Interface.SetReadTimeout(1000);
                        }
                        // Jump to app
                        resetDeviceToBoot();
                    }
                }
                catch (Exception ex)
                {
                    res = false;
                    OnUpdateException(ex);
                }
                finally
                {
                    // Gives the device time to restart before the port is reopened with the old
                    // settings.
                    Thread.Sleep(500);
                    if (_serialPort.IsOpen) { _serialPort.Close(); }

                    // Restored on success and failure so the caller's application link works
                    // again.
                    _modbus.WordOrder = oldWordOrder;
                    // Runs on success and failure alike, so the port is reopened at the old rate
                    // even if the bootloader rate was never set.
                    _serialPort.BaudRate = oldBaudrate;
                    _serialPort.Open();

                    if ((ReadTOut > 0) && (WriteTOut > 0))
                    {
                        _modbus.Interface.SetReadTimeout(oldReadTimeout);
                        _modbus.Interface.SetWriteTimeout(oldWriteTimeout);
                    }
                    else
                    {
                        _modbus.Interface.SetReadTimeout(1000);
                    }
                }
            }
            else
            {               // BOOTLOADER UPDATE
                // Skips the port and word order changes; the base method erases and writes the
                // image from flash start over the current link, then resets the device.
                res = base.UpdateBootloader(filePath);
            }
            OnUpdateResult(res);
        }

        /// <summary>
        /// startAddress is multiplied by page size and truncated to 16 bits, so a start byte
        /// address at or above 65536 wraps.
        /// </summary>
        private void ErasePages(UInt16 startAddress, UInt16 number)
        {
            // Erase needs a longer reply wait, so the read timeout is raised to 7 s and restored
            // in finally even when the write throws.
            int timeout = _modbus.Interface.GetReadTimeout();
            _modbus.Interface.SetReadTimeout(7000);
            UInt16[] erase_adr = new ushort[2];
            erase_adr[0] = (UInt16)(startAddress * _settings.Pagesize);
            // Register pair is the start as a byte address and the page count.
            erase_adr[1] = number;
            try
            {
                _modbus.Interface.WriteMultipleRegisters(WRITE_DO_RE_BUF_CLR_ADDR, erase_adr);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                _modbus.Interface.SetReadTimeout(timeout);
            }
        }
    }
}
