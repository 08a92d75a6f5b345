/*
 * Sensor options, one bit each, so several can be combined with bitwise OR; for example Analog |
 * Pressure is 1 + 32 = 33.
 */
using System.Runtime.CompilerServices;

namespace Sensor_Service_Software.Sensor
{
    public enum eOption
    {
        None = 0,
        Analog = 1 << 0,
        Ethernet = 1 << 1,
        MBus = 1 << 2,
        Profinet = 1 << 3,
        Sdi = 1 << 4,
        Pressure = 1 << 5,
        AnalogAlarm = 1 << 6,
        Profibus = 1 << 7
    };
}
