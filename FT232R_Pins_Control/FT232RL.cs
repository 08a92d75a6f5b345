/*
 * Lists FTDI USB-serial adapters and drives the RTS line of one of them through the FTD2XX_NET
 * wrapper. Each method makes its own FTDI handle, enumerates the attached devices, opens each one
 * by serial number to read its COM port name, and closes it again, so no handle is kept between
 * calls.
 */
using System;
using System.Collections.Generic;
using FTD2XX_NET;

namespace FT232R_Pins_Control
{
    public static class FT232RL
    {
        /// <summary>
        /// Finds the adapter whose COM port name equals comPortName exactly and sets its RTS line.
        /// If no device is attached, the loop never runs and the method returns without error.
        /// </summary>
        public static void Set_RTS(string comPortName, bool set)
        {
            FTDI myFtdiDevice = new FTDI();
            UInt32 ftdiDeviceCount = 0;
            FTDI.FT_STATUS ftStatus = FTD2XX_NET.FTDI.FT_STATUS.FT_OK;
            try
            {
                myFtdiDevice.ResetDevice();
                ftStatus = myFtdiDevice.GetNumberOfDevices(ref ftdiDeviceCount);
                FTDI.FT_DEVICE_INFO_NODE[] ftdiDeviceList = new FTDI.FT_DEVICE_INFO_NODE[(int)ftdiDeviceCount];
                ftStatus = myFtdiDevice.GetDeviceList(ftdiDeviceList);
                for (UInt32 i = 0; i < ftdiDeviceCount; i++)
                {
                    // Failing statuses here are not checked.
                    ftStatus = myFtdiDevice.OpenBySerialNumber(ftdiDeviceList[i].SerialNumber);
                    string FTDI_comportName;
                    ftStatus = myFtdiDevice.GetCOMPort(out FTDI_comportName);
                    if (FTDI_comportName == comPortName)
                    {
                        // The level passed to the driver is the inverse of set, so Set_RTS(port,
                        // true) calls SetRTS(false).
                        myFtdiDevice.SetRTS(!set);
                        // The matched device stays open until the Close after the loop.
                        break;
                    }
                    else if (i == ftdiDeviceCount - 1)
                    {
                        // Thrown only on the last device, after every earlier one has failed to
                        // match. The catch block then closes the handle.
                        throw new Exception("Incorrect port name " + comPortName);
                    }
                    // Not the wanted adapter: closed before the handle opens the next one.
                    myFtdiDevice.Close();
                }
                myFtdiDevice.Close();
            }
            catch (Exception ex)
            {
                myFtdiDevice.Close();
                // The caught exception is replaced by a plain Exception holding its message and
                // the last FT_STATUS. Its original type and stack trace are lost.
                throw new Exception(ex.Message + "\nFT_Status:" + ftStatus.ToString());
            }
        }

        public static List<FTDIPort> GetFtdiPorts()
        {
            FTDI myFtdiDevice = new FTDI();
            UInt32 ftdiDeviceCount = 0;
            List<FTDIPort> lst = new List<FTDIPort>();
            myFtdiDevice.GetNumberOfDevices(ref ftdiDeviceCount);
            FTDI.FT_DEVICE_INFO_NODE[] ftdiDeviceList = new FTDI.FT_DEVICE_INFO_NODE[(int)ftdiDeviceCount];
            myFtdiDevice.GetDeviceList(ftdiDeviceList);
            UInt32 counter = 0;
            foreach (FTDI.FT_DEVICE_INFO_NODE device in ftdiDeviceList)
            {
                // A device that fails to open is skipped without any error.
                if (myFtdiDevice.OpenBySerialNumber(device.SerialNumber) == FTDI.FT_STATUS.FT_OK)
                {
                    try
                    {
                        string com = "";
                        myFtdiDevice.GetCOMPort(out com);
                        // Adapters that report a null or empty COM port name are left out of the
                        // list.
                        if (com != null && com.Length > 0)
                        {
                            lst.Add(new FTDIPort(com, device.Description.ToString(), device.SerialNumber.ToString()));
                        }
                    }
                    finally
                    {
                        myFtdiDevice.Close();
                    }
                }
                counter++;
            }
            return lst;
        }

        public static List<FTDIPort> GetFtdiPorts(string description)
        {
            List<FTDIPort> lst_ftdi = GetFtdiPorts();
            List<FTDIPort> lst = new List<FTDIPort>();
            foreach (FTDIPort lst_pop in lst_ftdi)
            {
                // Uses exact, case-sensitive equality. Matches keep the enumeration order.
                if (lst_pop.Description == description)
                {
                    lst.Add(lst_pop);
                }
            }

            return lst;
        }
    }

    /// <summary>
    /// Holds one adapter's COM port name, description and serial number, as set by the constructor.
    /// </summary>
    public class FTDIPort
    {
        public string Comport;
        public string Description;
        public string SerialNumber;

        public FTDIPort(string comport, string description, string serialNumber)
        {
            Comport = comport;
            Description = description;
            SerialNumber = serialNumber;
        }
    }
}
