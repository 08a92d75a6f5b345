/*
 * Base class for firmware uploaders that talk to a device through a CsModbus connection.
 * Subclasses implement Upload and report through the protected On... methods, which raise the
 * progress, position, erase, bootloader, exception and result events. Shared helpers pack file
 * bytes into Modbus register arrays, either in frames of up to 246 bytes counted in NumTxBytes or
 * in 4-byte groups. CheckFirmware verifies a program file and compares its code signature with one
 * the caller reads from the device. UpdateBootloader sets factory mode, erases the bootloader and
 * rewrites it in 240-byte blocks, then resets the device.
 */
using System;
using ModbusLib;
using System.IO;
using System.Threading;

using SensorData;

namespace Firmware
{
    public abstract class FirmwareUpload
    {
        public delegate void ReportUpProgress(int prog);
        public event ReportUpProgress ReportUploadProgress;
        protected virtual void OnUpdateProgress(int prog)
        {
            ReportUploadProgress(prog);
        }

        public delegate void ReportSectorPos(int pos);
        public event ReportSectorPos ReportUpdateSectorPos;
        protected virtual void OnUpdateSectorPos(int pos)
        {
            if (ReportUpdateSectorPos != null)
            {
                ReportUpdateSectorPos(pos);
            }
        }

        public delegate void ReportDataBytePos(int pos);
        public event ReportDataBytePos ReportUpdateDataBytePos;
        protected virtual void OnUpdateDataBytePos(int pos)
        {
            if (ReportUpdateDataBytePos != null)
            {
                ReportUpdateDataBytePos(pos);
            }
        }

        public delegate void ReportException(Exception ex);
        public event ReportException ReportUpdateException;
        protected virtual void OnUpdateException(Exception ex)
        {
            ReportUpdateException(ex);
        }

        public delegate void ReportUpResult(bool res);
        public event ReportUpResult ReportUploadResult;
        protected virtual void OnUpdateResult(bool res)
        {
            ReportUploadResult(res);
        }

        public delegate void ReportFlashErase(bool state);
        public event ReportFlashErase ReportFlashEraseEvent;
        protected virtual void OnReportFlashErase(bool state)
        {
            if (ReportFlashEraseEvent != null)
            {
                ReportFlashEraseEvent(state);
            }
        }

        public delegate void ReportEnterBootloader(bool state);
        public event ReportFlashErase ReportEnterBootloaderEvent;
        protected virtual void OnEnterBootloader(bool state)
        {
            if (ReportEnterBootloaderEvent != null)
            {
                ReportEnterBootloaderEvent(state);
            }
        }

        protected CsModbus _modbus;
        public abstract void Upload(string filePath, int ReadTOut = 0, int WriteTOut = 0);
        protected FirmwareUploadSettings _settings;

        /// <summary>
        /// Largest payload per register write built by cpBytetoUInt16: 246 bytes, which is 123
        /// registers.
        /// </summary>
        protected const Byte MB_MAX_FRAME_DATA_LENGHT = 246;
        /// <summary>
        /// Bytes per flash write block; 240 bytes fill the 120-register SendData arrays exactly
        /// through MemCopyBytesToMB.
        /// </summary>
        protected const int FLASH_BLOCK_LENGTH = 240;
        protected const UInt16 WRITE_CMD_BOOT_MODE = 64452;
        protected const UInt16 WRITE_CMD_ERASEBL = 60496;
        /// <summary>
        /// Running total of bytes taken by cpBytetoUInt16, including an odd trailing byte;
        /// uploaders reset it and scale it for progress.
        /// </summary>
        protected int NumTxBytes;
        /// <summary>
        /// Overlays two bytes on one UInt16: byteVal1 sits at offset 0 and byteVal0 at offset 1, so
        /// on a little-endian host byteVal0 is the high byte.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
        protected struct USHORT_UNION
        {
            [System.Runtime.InteropServices.FieldOffset(0)]
            public UInt16 ushortVal;
            [System.Runtime.InteropServices.FieldOffset(1)]
            public byte byteVal0;
            [System.Runtime.InteropServices.FieldOffset(0)]
            public byte byteVal1;
        }
        public FirmwareUpload()
        {

        }
        public FirmwareUpload(CsModbus modbus, FirmwareUploadSettings settings)
        {
            _modbus = modbus;
            _settings = settings;
        }
        /// <summary>
        /// Upper 16 bits become the major part and lower 16 bits a two-digit minor part: 0x0001000A
        /// gives "1.10", 0x00010005 gives "1.05".
        /// </summary>
        public static string Codeversion2String(uint version)
        {
            return ((UInt16)(version >> 16)).ToString() + "." + ((UInt16)(version)).ToString("D2");
        }
        /// <summary>
        /// Returns the elapsed time in whole milliseconds, so 1.2 s reports 1200; returns 0 when all
        /// nTry attempts time out.
        /// </summary>
        public int TryToConnect(int nTry, int timeout)
        {
            // Only TimeoutException causes a retry, after sleeping timeout ms; any other exception
            // from GetCodeSignature leaves the method. The measured time includes the sleeps of
            // failed attempts.
            DateTime t0 = DateTime.Now;
            int n = nTry;
            while (n > 0)
            {
                try
                {
                    _modbus.GetCodeSignature();
                    TimeSpan delta = DateTime.Now - t0;
                    return (int)delta.TotalMilliseconds;
                }
                catch (TimeoutException)
                {
                    Thread.Sleep(timeout);
                    n--;
                }
            };
            return 0;
        }
        public void resetDeviceToBoot()
        {
            try
            {
                // InvalidOperationException and TimeoutException are swallowed, so a device that
                // does not answer after this command does not fail the caller; other exceptions
                // still propagate.
                _modbus.writeSecureRegister(WRITE_CMD_BOOT_MODE, 0x00000000);
            }
            catch (InvalidOperationException ex)
            {
            }
            catch(TimeoutException ex)
            {
            }
        }

        /// <summary>
        /// Takes 246 bytes from index when that many remain, otherwise the rest, and moves index
        /// past them. For a 4096-byte sector, sixteen calls take 246 bytes each (3936) and the
        /// seventeenth takes 160 bytes as 80 registers. An odd last byte goes in the high byte with
        /// zero in the low byte. With nothing left it sets index to dat.Length and returns null.
        /// </summary>
        protected UInt16[] cpBytetoUInt16(byte[] dat, ref int index)
        {
            int restLng = dat.Length - index;
            UInt16[] ret;

            if (restLng >= MB_MAX_FRAME_DATA_LENGHT)
            {
                ret = new UInt16[MB_MAX_FRAME_DATA_LENGHT / 2];
                NumTxBytes += MB_MAX_FRAME_DATA_LENGHT;
                for (int i = 0; i < MB_MAX_FRAME_DATA_LENGHT / 2; i++)
                {
                    ret[i] = ToUInt16(dat, index);
                    index += 2;
                }
            }
            else if (restLng > 0)
            {
                ret = new UInt16[restLng / 2 + restLng % 2];
                NumTxBytes += restLng;

                for (int i = 0; i < restLng / 2; i++)
                {
                    ret[i] = ToUInt16(dat, index);
                    index += 2;
                }
                if (restLng % 2 == 1)
                {
                    byte[] help = new byte[2];
                    help[0] = dat[index];
                    help[1] = 0x00;
                    ret[restLng / 2] = ToUInt16(help, 0);
                    index++;
                }
            }
            else
            {
                index = dat.Length;
                return null;
            }
            return ret;
        }

        protected UInt16 ToUInt16(byte[] dat, int index)
        {
            // Reads dat[index] and dat[index + 1] as one register, first byte high on a
            // little-endian host: bytes 0x12, 0x34 give 0x1234.
            USHORT_UNION h_union = new USHORT_UNION();
            h_union.byteVal0 = dat[index++];
            h_union.byteVal1 = dat[index];
            return h_union.ushortVal;
        }

        public void CheckFirmware(string firmwarePath, UInt32 signature)
        {
            // Read throws InvalidFlashFileException for a too-short file, a length mismatch or a
            // bad checksum before the signature is compared; success returns nothing.
            ProgramFile program = new ProgramFile();
            program.Read(firmwarePath, _settings.HeaderOffset);

            if (signature != program.Header.CodeSignature)
            {
                throw new InvalidFlashFileException("Chosen file does not fit to device...");
            }
        }

        protected void MemCopyBytesToMB(ref UInt16[] des, int idxD, ref byte[] Src, int idxS, UInt32 n)
        {
            // Copies n / 4 groups of four bytes as two registers each; with n = 240 that is 60
            // groups filling 120 registers. Bytes past a multiple of four are not copied.
            for (int i = 0; i < n / 4; i++)  // 4 Byte mal
            {
                des[idxD] = ToUInt16(Src, idxS);
                idxS += 2;
                des[idxD + 1] = ToUInt16(Src, idxS);
                idxS += 2;
                idxD += 2;
            }
        }
        public void EraseBootloader()
        {
            const UInt32 ERASE_SIG = 0x4F50454E;
            // The read timeout is raised to 7000 ms for the erase command and restored in finally
            // even when the write throws; TimeoutException is not caught and reaches the caller.
            int timeout = _modbus.Interface.GetReadTimeout();
            _modbus.Interface.SetReadTimeout(7000);
            try
            {
                _modbus.writeSecureRegister(WRITE_CMD_ERASEBL, ERASE_SIG);
            }
            catch (InvalidOperationException)
            {
            }
            finally
            {
                _modbus.Interface.SetReadTimeout(timeout);
            }
        }

        public bool UpdateBootloader(string filePath)
        {
            const UInt32 startAddressBL = 0x08000000;
            UInt32 address;
            int n = 0;
            bool res = true;
            UInt16[] SendData = new UInt16[120];

            // This call sits outside the try, so an exception here skips the resetDevice at the
            // end.
            _modbus.setFactoryMode();

            try
            {
                EraseBootloader();
                using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    double factor = 1d / fs.Length * 100d;
                    // The buffer is rounded up to whole 240-byte blocks, and its zero-initialized
                    // tail pads the last block: a 1000-byte file gives 5 blocks in 1200 bytes, the
                    // last 200 of them zero.
                    Int64 nSectors = (fs.Length / FLASH_BLOCK_LENGTH);
                    if ((fs.Length % FLASH_BLOCK_LENGTH) > 0)
                    {
                        nSectors++;
                    }

                    byte[] ReadData = new byte[nSectors * FLASH_BLOCK_LENGTH];
                    fs.Read(ReadData, 0, (int)fs.Length);
                    address = startAddressBL;

                    while (n < nSectors * FLASH_BLOCK_LENGTH)
                    {
                        MemCopyBytesToMB(ref SendData, 0, ref ReadData, n, FLASH_BLOCK_LENGTH);
                        _modbus.WriteFlash(address, SendData);

                        n += FLASH_BLOCK_LENGTH;
                        address += FLASH_BLOCK_LENGTH;
                        OnUpdateDataBytePos(n);
                        OnUpdateProgress((int)(factor * n));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including in the erase, is reported through the exception event and
                // makes the result false; resetDevice below runs in both cases.
                res = false;
                OnUpdateException(ex);
            }

            _modbus.resetDevice();
            return res;

        }
    }
}
