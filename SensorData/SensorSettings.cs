/*
 * Plain settings holders for display, alarm and M-Bus configuration, plus an index pair for one
 * M-Bus value, with no behaviour beyond field defaults.
 */
using System;

namespace SensorData
{
    public class DisplaySet
    {
        public Boolean Rotate;
        public UInt16 BlValue;
        public Boolean DimEnable;
        public UInt16 DimTimeout;
    }

    public class AlarmSet
    {
        public Boolean Enable;
        public UInt16 ValIdx = 4; //dew point
        public float Value = 20;
        public float Hyst = 2;
        public UInt16 Lim = 1; //low
    }

    public class MBusDat
    {
        public Byte PrimAdr;
        public string Id;
        public Byte Medium;
        public Byte Baudrate;

        public String Mfc;
    }

    /// <summary>
    /// A value type, so assigning or passing it copies both indices.
    /// </summary>
    public struct MBusVal
    {
        public uint valueIdx;
        public uint unitIdx;

        public MBusVal(uint vidx, uint uidx)
        {
            valueIdx = vidx;
            unitIdx = uidx;
        }
    }
}
