// Stand-in for FTDI's managed D2XX wrapper FTD2XX_NET.dll (class FTDI) and the FTDI USB adapters
// behind it (not served here; no hardware access). It holds simulated adapters, each with a serial
// number, a description, a COM port and an RTS line, and offers only the members that
// FT232R_Pins_Control calls. Tests add adapters with FTDI.AddSimulatedAdapter and read the RTS line
// from the returned SimulatedAdapter.
using System.Collections.Generic;
using System.Linq;

namespace FTD2XX_NET
{
    /// <summary>
    /// A simulated FTDI adapter as the driver lists it.
    /// </summary>
    public class SimulatedAdapter
    {
        public string SerialNumber { get; }
        public string Description { get; }
        /// <summary>
        /// The virtual COM port name, empty when the adapter has none.
        /// </summary>
        public string ComPort { get; }
        /// <summary>
        /// State of the RTS line as last set through SetRTS.
        /// </summary>
        public bool Rts { get; internal set; }
        /// <summary>
        /// Held open by a handle; another handle cannot open it until that one is closed.
        /// </summary>
        public bool IsOpen { get; internal set; }

        public SimulatedAdapter(string serialNumber, string description, string comPort)
        {
            SerialNumber = serialNumber;
            Description = description;
            ComPort = comPort;
        }
    }

    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK = 0,
            FT_INVALID_HANDLE = 1,
            FT_DEVICE_NOT_FOUND = 2,
            FT_DEVICE_NOT_OPENED = 3
        }

        public class FT_DEVICE_INFO_NODE
        {
            public string SerialNumber;
            public string Description;
        }

        private static readonly List<SimulatedAdapter> Adapters = new List<SimulatedAdapter>();

        /// <summary>
        /// Plugs in a simulated adapter; the driver lists adapters in the order they were added.
        /// </summary>
        public static SimulatedAdapter AddSimulatedAdapter(string serialNumber, string description, string comPort)
        {
            var adapter = new SimulatedAdapter(serialNumber, description, comPort);
            lock (Adapters)
                Adapters.Add(adapter);
            return adapter;
        }

        /// <summary>
        /// Unplugs every simulated adapter.
        /// </summary>
        public static void ClearSimulatedAdapters()
        {
            lock (Adapters)
                Adapters.Clear();
        }

        private SimulatedAdapter _opened;

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            lock (Adapters)
                devcount = (uint)Adapters.Count;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Fills the caller's array with one node per adapter, as far as the array reaches.
        /// </summary>
        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            lock (Adapters)
                for (int i = 0; i < devicelist.Length && i < Adapters.Count; i++)
                    devicelist[i] = new FT_DEVICE_INFO_NODE { SerialNumber = Adapters[i].SerialNumber, Description = Adapters[i].Description };
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Opens the adapter with this serial number on this handle. An adapter held open elsewhere
        /// is refused; a handle still open is replaced, as the driver does, and its adapter stays
        /// held.
        /// </summary>
        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            lock (Adapters)
            {
                var adapter = Adapters.FirstOrDefault(a => a.SerialNumber == serialnumber);
                if (adapter == null)
                    return FT_STATUS.FT_DEVICE_NOT_FOUND;
                if (adapter.IsOpen)
                    return FT_STATUS.FT_DEVICE_NOT_OPENED;
                _opened = adapter;
                _opened.IsOpen = true;
                return FT_STATUS.FT_OK;
            }
        }

        public FT_STATUS GetCOMPort(out string ComPortName)
        {
            ComPortName = _opened == null ? "" : _opened.ComPort;
            return _opened == null ? FT_STATUS.FT_DEVICE_NOT_OPENED : FT_STATUS.FT_OK;
        }

        public FT_STATUS SetRTS(bool Enable)
        {
            if (_opened == null)
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            _opened.Rts = Enable;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// A reset needs an open adapter; it leaves the RTS line as it is.
        /// </summary>
        public FT_STATUS ResetDevice()
        {
            return _opened == null ? FT_STATUS.FT_DEVICE_NOT_OPENED : FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            if (_opened == null)
                return FT_STATUS.FT_INVALID_HANDLE;
            _opened.IsOpen = false;
            _opened = null;
            return FT_STATUS.FT_OK;
        }
    }
}
