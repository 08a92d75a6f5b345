/*
 * Descriptor of one calibration slot; Index is filled on read but is not used on write.
 */
using System;

namespace OcModbusLib.Data
{
    public class PidCalibrationDescription
    {
        public ushort Index;
        public DateTime Date;
        public string Name;
        public bool FactoryLock;
        public uint CalibrationType;
    }
}
