/*
 * Turns M-Bus baud and medium indices into display names from fixed tables.
 */
using System;
using System.Linq;

namespace SensorData
{
    public static class MBusBaud
    {
        static string[] _baudrates =
        {
            "2400",
            "4800",
            "9600",
        };
        /// <summary>
        /// An index past the table falls back to 0, so 3 or 7 both give "2400" instead of throwing.
        /// </summary>
        public static string GetBaudrateName(uint baudIndex)
        {
            if (baudIndex >= _baudrates.Count())
            {
                baudIndex = 0;
            }
            return _baudrates[baudIndex];
        }
                
    }

    public static class MBusMedium
    {
        static string[] _mediums =
        {
        "Other",
        "Oil",
        "Electricity",
        "Gas",
        "Heat",
        "Steam",
        "Hot Water",
        "Water",
        "H.C.A.",
        "Compressed Air",
        "C.L.M. - in",
        "C.L.M. - out",
        "Hot Water Mode 2",
        "Water Mode 2",
        "Bus / System",
        "Reserved",
        };
        /// <summary>
        /// No bounds check: an index of 16 or more throws IndexOutOfRangeException.
        /// </summary>
        public static string GetMediumName(uint mediumIndex)
        {
            return _mediums[mediumIndex];
        }
    }
}
