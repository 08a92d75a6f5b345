/*
 * Uploads firmware over an Ethernet Modbus link into the device's external flash, then restarts
 * the device and waits for it to come back. Upload checks the file against the application's code
 * signature. It erases external flash block by block and writes the file in 240-byte blocks from
 * address 0, which drives progress to about 50%. It then requests boot mode and spends the rest of
 * the progress bar on the disconnect and reconnect wait. The result event fires once, false if a
 * step threw or the reconnect wait ran past 20 seconds.
 */
using ModbusLib;
using System;
using System.IO;
using System.Threading;

namespace Firmware
{
    public class FirmwareUploadEthernet : FirmwareUpload
    {
        public FirmwareUploadEthernet(CsModbus modbus, FirmwareUploadSettings settings)
            : base(modbus, settings)
        {
        }

        public override void Upload(string filePath, int ReadTOut = 0, int WriteTOut = 0)
        {
            bool res = true;
            int n = 0;
            int nSectors;
            UInt32 address = 0;

            UInt16[] SendData = new UInt16[120];
            double factor;

            UInt32 tcounter = 0;

            try
            {
                OnEnterBootloader(true);

                // check fw 
                CheckFirmware(filePath, _modbus.GetCodeSignatureApp());

                OnEnterBootloader(false);
                OnReportFlashErase(true);

                using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // factor maps bytes written to 0–50%; a 10,000-byte file pads to 10,080 bytes,
                    // ending at int(50.4) = 50.
                    factor = 1d / fs.Length * 50d;

                    Int64 Sectors = (fs.Length / FLASH_BLOCK_LENGTH);

                    if ((fs.Length % FLASH_BLOCK_LENGTH) > 0)
                    {
                        Sectors++;
                    }

                    byte[] ReadData = new byte[Sectors * FLASH_BLOCK_LENGTH];

                    fs.Read(ReadData, 0, (int)fs.Length);

                    // Erasing uses the device block size, not the 240-byte write block: 10,000
                    // bytes with 4096-byte blocks erases at 0, 4096 and 8192.
                    nSectors = (int)(fs.Length / _settings.ExternalFlashBlocksize);
                    if ((fs.Length % _settings.ExternalFlashBlocksize) != 0)
                    {
                        nSectors++;
                    }

                    if (nSectors > 0)
                    {
                        for (UInt32 i = 0; i < nSectors; i++)
                        {
                            address = (UInt32)(i * _settings.ExternalFlashBlocksize);
                            _modbus.EraseExtFlash(address, 1);
                        }
                    }
                    OnReportFlashErase(false);

                    address = 0;

                    while (n < (Sectors * FLASH_BLOCK_LENGTH))
                    {
                        MemCopyBytesToMB(ref SendData, 0, ref ReadData, n, FLASH_BLOCK_LENGTH);
                        _modbus.WriteExtFlash(address, SendData);
                        OnUpdateDataBytePos(n);

                        // Both position events get the byte offset of the block about to be
                        // counted, before n advances.
                        OnUpdateSectorPos(n);
                        n += FLASH_BLOCK_LENGTH;
                        address += FLASH_BLOCK_LENGTH;
                        OnUpdateProgress((int)(factor * n));
                    }

                    // resetDeviceToBoot already swallows its timeout and invalid-operation errors;
                    // the extra catch and finally let the wait run even if it throws anything
                    // else.
                    _modbus.setFactoryMode();
                    try
                    {
                        resetDeviceToBoot();
                    }
                    catch { }
                    finally
                    {
                        //delay
                        DateTime t0;
                        int estDur = 30; // estimated duration of device reset in seconds
                        int procFin = (int)(factor * n); // finished precent  progess  (in percent of 100%)
                        // actDur = 50 / 30, about 1.67 percent per second of waiting, added on top
                        // of procFin.
                        double actDur = (1.0 / estDur) * 50.0;

                        // first step: wait until device disconnect
                        tcounter = 0;
                        // Waits at most 30 one-second steps for the connection to drop.
                        while (_modbus.Interface.GetConnectionStatus() && tcounter < estDur)
                        {
                            Thread.Sleep(1000);
                            tcounter++;
                            OnUpdateProgress((int)(procFin + actDur * tcounter));
                        }

                        // 2nd step: wait until device is connedtetd
                        t0 = DateTime.Now;
                        // Polls once a second until reconnect or 20 s have passed.
                        while (!_modbus.Interface.GetConnectionStatus() && tcounter < 50)
                        {
                            // tcounter carries over from the first wait, so this loop also stops
                            // once both waits total 50 seconds; only passing 20 s here sets res to
                            // false.
                            if ((DateTime.Now - t0).TotalSeconds > 20)
                            {
                                res = false;
                                break;
                            }
                            else
                            {
                                Thread.Sleep(1000);
                                tcounter++;
                                OnUpdateProgress((int)(procFin + actDur * tcounter));
                            }
                        }

                        // Progress is set to 100 whether or not the device reconnected.
                        OnUpdateProgress(100);
                    }
                }
            }
            catch (Exception ex)
            {
                res = false;
                OnUpdateException(ex);
            }
            OnUpdateResult(res);
        }
    }
}
