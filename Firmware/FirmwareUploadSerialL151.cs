/*
 * Uploads firmware over a serial Modbus link to a bootloader that takes the image in 4096-byte
 * sectors. Upload resets the device to boot, reads its code signature and compares it with four
 * bytes at offset 260 of the file. It then sends the total page count once. For each sector it
 * writes the sector number, streams 4096 bytes as register writes of up to 246 bytes, and writes
 * the number again to a load register. A partial last sector is zero-padded and sent the same way.
 * Progress comes from NumTxBytes, and a final boot reset ends the upload.
 */
using System;
using System.Text;
using System.IO.Ports;
using ModbusLib;
using System.IO;
using System.Threading;

using SensorData;

namespace Firmware
{
    public class FirmwareUploadSerialL151 : FirmwareUpload
    {
        private const Int32 SECTOR_BYTE_SIZE = 4096;                  // L151 Besonderheit, sector eleraser 4Kbyte
        private const Int32 PAGE_BYTE_SIZE = 256;                     // Write L151 Flash in 256 Byteblock 
        /// <summary>
        /// Device sector numbers are the file sector index plus 2, so file sector 0 goes to sector
        /// 2.
        /// </summary>
        private const Byte SECTOR_OFFSET = 2;                         // 2 sectors are reserved for boot

        /// <summary>
        /// Register addresses used in order: page count, sector number, page data, then the load
        /// write for the sector.
        /// </summary>
        private const UInt16 WRITE_5_REG_SECTORS_ADDR = 61000;
        private const UInt16 WRITE_SECTORADDR_ADDR = 61010;
        private const UInt16 WRITE_PAGEDATA_ADDR = 61020;
        private const UInt16 LOAD_PAGEDATA_ADDR = 61030;

        private SerialPort _serialPort;

        public FirmwareUploadSerialL151() 
        {
        }

        public FirmwareUploadSerialL151(CsModbus modbus, SerialPort serialPort, FirmwareUploadSettings settings)
            : base(modbus, settings)
        {
            _serialPort = serialPort;
        }

        public override void Upload(string filePath, int ReadTOut = 0, int WriteTOut = 0)
        {
            bool res = true;
            int n = 0;
            UInt32 signatureNew;

            byte[] file_sector = new byte[SECTOR_BYTE_SIZE];
            Int64 nSectors;
            int remain = 0;

            UInt16[] address = new ushort[1];
            UInt16[] dataOut;
            UInt16[] HeaderSize = new ushort[1];

            NumTxBytes = 0;

            try
            {
                using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    OnEnterBootloader(true);

                    double factor = 1d / fs.Length * 100d;
                    // nSectors counts whole sectors and remain the bytes of a trailing partial
                    // one: 10,000 bytes gives 2 sectors and remain 1808.
                    nSectors = (fs.Length / SECTOR_BYTE_SIZE);
                    remain = (int)(fs.Length % SECTOR_BYTE_SIZE);


                    resetDeviceToBoot(); 

                    signatureNew = _modbus.GetCodeSignature();                
                    
                    OnEnterBootloader(false);
                    OnReportFlashErase(true);

                    // send firmware ... 
                    for (; n < nSectors; n++)
                    {
                        address[0] = (UInt16)(n + SECTOR_OFFSET);
                        OnUpdateSectorPos(address[0] - 1);
                        fs.Read(file_sector, 0, SECTOR_BYTE_SIZE);

                        if (n == 0)
                        {
                            Int32 HeaderOffset = 260;  // CodeSignatur position

                            // BitConverter yields host byte order, so on a little-endian host file
                            // bytes 260–263 must hold the signature least significant byte first.
                            byte[] help = BitConverter.GetBytes(signatureNew);
                            for (int i=0;i<4;i++)
                            {
                                if (help[i]!=file_sector[HeaderOffset])
                                {
                                    resetDeviceToBoot();
                                    throw new InvalidFlashFileException("Chosen file does not fit to device...");
                                }
                                HeaderOffset++;
                            }
                            
                            // Page count is whole sectors times 16 pages of 256 bytes, plus 16
                            // more when a partial sector follows: 10,000 bytes gives 32 + 16 = 48.
                            HeaderSize[0] = (UInt16)((nSectors * SECTOR_BYTE_SIZE ) / PAGE_BYTE_SIZE );
                            if (remain != 0) HeaderSize[0] += (UInt16)((SECTOR_BYTE_SIZE / PAGE_BYTE_SIZE));
                            WriteSectorAddress(WRITE_5_REG_SECTORS_ADDR, HeaderSize);
                            Thread.Sleep(5);
                        }

                        // Each sector is sent as its number, then data frames, then the load write
                        // with the same number; 4096 bytes make 16 frames of 246 bytes plus one of
                        // 160.
                        int idx = 0;
                        // Write Sectoraddress
                        WriteSectorAddress(WRITE_SECTORADDR_ADDR, address);          


                        // Write 4096 Bytes
                        while (idx < file_sector.Length)
                        {
                            OnUpdateDataBytePos(idx);
                            dataOut = cpBytetoUInt16(file_sector, ref idx);

                            // Progress is computed before the frame is sent, from the NumTxBytes
                            // that cpBytetoUInt16 just advanced.
                            OnUpdateProgress((int)(factor * NumTxBytes));
                            _modbus.Interface.WriteMultipleRegisters(WRITE_PAGEDATA_ADDR, dataOut);
                        }
                        WriteSectorAddress(LOAD_PAGEDATA_ADDR, address);          
                    }
                    OnReportFlashErase(false);

                    // write last data blocks
                    if (remain > 0)
                    {
                        // Reports the current sector number before address moves to nSectors + 2.
                        OnUpdateSectorPos(address[0]);
                        address[0] = (UInt16)(nSectors + SECTOR_OFFSET);

                        // Zeroing is needed because the whole 4096-byte buffer is still sent, so
                        // bytes after remain go out as zero.
                        for (int i = 0; i < SECTOR_BYTE_SIZE; i++)
                        {
                            file_sector[i] = 0;
                        }

                        fs.Read(file_sector, 0, remain);

                        int idx = 0;

                        // Write Sectoraddress
                        WriteSectorAddress(WRITE_SECTORADDR_ADDR, address);

                        while (idx < file_sector.Length)
                        {
                            OnUpdateDataBytePos(idx);

                            dataOut = cpBytetoUInt16(file_sector, ref idx);
                            _modbus.Interface.WriteMultipleRegisters(WRITE_PAGEDATA_ADDR, dataOut);
                            OnUpdateProgress((int)(factor * NumTxBytes));
                        }
                        WriteSectorAddress(LOAD_PAGEDATA_ADDR, address);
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

            OnUpdateResult(res);

        }

        /// <summary>
        /// Raises the read timeout to 5000 ms for one register write and restores the caller's
        /// value in finally; exceptions are rethrown to the caller.
        /// </summary>
        private void WriteSectorAddress(UInt16 address, UInt16[] SectorAddress)
        {
            int timeout = _modbus.Interface.GetReadTimeout();
            _modbus.Interface.SetReadTimeout(5000);
            try
            {
                _modbus.Interface.WriteMultipleRegisters(address, SectorAddress);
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
