/*
 * Maps unit indices to unit strings and back through one shared table, and offers small groups of
 * units for checking which kind of quantity a unit belongs to. Both lookups use the table's order,
 * so an entry's position is its index in either direction, and BusValue reads the table directly
 * by index.
 */
using System;
using System.Collections.Generic;

namespace SensorData
{
    public static class SSUnits
    {
        public static string[] units =
            {
            " ",
            "°C",
            "°F",
            "%RH",
            "°Ctd",
            "°Ftd",
            "mg/kg",
            "mg/m³",
            "g/kg",
            "g/m³",
            "m/s",
            "fpm",
            "Nm/s",
            "SFPM",
            "m³/h",
            "m³/min",
            "ltr/min",
            "ltr/s",
            "cfm",
            "Nm³/h",
            "Nm³/min",
            "Nltr/min",
            "Nltr/s",
            "SCFM",
            "m³",
            "ltr",
            "cf",
            "Nm³",
            "Nltr",
            "SCF",
            "ppm",
            "atm°C",
            "atm°F",
            "Pa",
            "hPa",
            "kPa",
            "MPa",
            "mbar",
            "bar",
            "psi",
            "mV",
            "V",
            "µV",
            "kV",
            "mA",
            "A",
            "kg/s",
            "kg",
            "AVm³/h",
            "AVl/h",
            "AVkg/h",
            "AVcf/h",
            "kg/h",
            "kg/min",
            "Ohm",
            "Hz",
            "%",
            "kW",
            "kWh",
            "PCS",
            "kVA",
            "kVAr",
            "-",
            "€",
            "cts/m³",
            "W",
            "Wh",
            "h",
            "dB",
            "mm",
            "inch",
            "ltr/h",
            "Nltr/h",
            };

        /// <summary>
        /// No bounds check: an index past the last entry throws IndexOutOfRangeException.
        /// </summary>
        public static string getUnitName(uint UnitIndex)
        {
            return units[UnitIndex];
        }

        /// <summary>
        /// Linear search using exact, case-sensitive string comparison that returns the first
        /// match; "°C" gives 1, and "%" gives 56 and never matches "%RH" at 3.
        /// </summary>
        public static uint getUnitIndex(string name)
        {
            // 0xFF (255) is returned when no name matches; it lies past the end of the table, so
            // it cannot be taken for a real position.
            uint i = 0xFF;

            for (uint j = 0; j < units.Length; j++)
            {
                if (name == units[j])
                {
                    i = j;
                    break;
                }
            }

            return i;
        }

        /// <summary>
        /// These groups hold strings that also appear in the table; UnitRelHumList uses "%" rather
        /// than "%RH".
        /// </summary>
        public static List<String> UnitTempList = new List<String>() { "°C", "°F" };
        public static List<String> UnitDpList = new List<String>() { "°Ctd", "°Ftd" };
        public static List<String> UnitPresList = new List<String>() { "hPa", "mbar", "bar", "psi", "MPa" };
        public static List<String> UnitAbsHumList = new List<String>() { "mg/kg", "mg/m³" };
        public static List<String> UnitDispAbsHumList = new List<String>() { "mg/kg", "mg/m³", "g/kg", "g/m³" };
        public static List<String> UnitRelHumList = new List<String>() { "%" };
        public static List<String> UnitVapRatList = new List<String>() { "ppm" };

        /// <summary>
        /// Returns true when unit equals any entry of typeList exactly; for example "bar" is in
        /// UnitPresList but "Pa" and "kPa" are not.
        /// </summary>
        public static bool IsUnitOfType(List<String> typeList, String unit)
        {
            Boolean ret = false;
            { foreach (String listUnit in typeList) 
                if (listUnit == unit)
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

    }
}
