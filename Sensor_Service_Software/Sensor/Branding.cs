/*
 * Plain data classes that describe branding and the sensors the application supports.
 * SensorConfiguration lists, per group, the values a sensor offers, and CS_Sensor turns these
 * lists into its own value models. RegisterUnit pairs a holding-register address with the unit
 * text shown for that register.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using SensorData;
using Utilities;
using static Utilities.ExceptionHandler;
using static Utilities.Constants;

namespace Sensor_Service_Software.Sensor
{
    public class RegisterUnit
    {
        /// <summary>
        /// Address that CS_Sensor passes to getFloat or getU32 when it polls the value in this
        /// unit.
        /// </summary>
        public ushort Register { get; set; }
        public String Unit { get; set; }
    }
    public class SensorValueConfiguration
    {
        public String Name { get; set; }
        public List<String> UnitList { get; set; }
        /// <summary>
        /// CS_Sensor indexes this list with a saved unit index, or with 0 when there is none, so it
        /// needs at least one entry.
        /// </summary>
        public List<RegisterUnit> RegisterUnitList { get; set; }
        /// <summary>
        /// CS_Sensor checks whether this text contains "F" (float read) or "D" (32-bit unsigned
        /// read); any other text leaves the value unread.
        /// </summary>
        public String Format { get; set; }
        /// <summary>
        /// Null becomes register 0 in CS_Sensor, which turns off reading and writing the display
        /// unit for that value.
        /// </summary>
        public UInt16? DisplayUnitIndexRegister { get; set; }
    }

    public class SensorConfiguration
    {
        public UInt32 Signature { get; set; }

        public String Name { get; set; }

        public List<SensorValueConfiguration> DisplayValues { get; set; } = new List<SensorValueConfiguration>();
        public List<SensorValueConfiguration> ActualValues { get; set; } = new List<SensorValueConfiguration>();
        public List<SensorValueConfiguration> ExtendedValues { get; set; } = new List<SensorValueConfiguration>();

        public List<SensorValueConfiguration> RawValues { get; set; } = new List<SensorValueConfiguration>();

        /// <summary>
        /// CS_Sensor places a "Disabled" entry ahead of these names, and also copies them into its
        /// alarm list.
        /// </summary>
        public List<String> AnalogOutputValues { get; set; } = new List<string>();

        /// <summary>
        /// CS_Sensor copies each entry into a new ValUnit but keeps the same UnitList reference.
        /// </summary>
        public List<ValUnit> MBusValues { get; set; } = new List<ValUnit>();

    }

    public class Branding
    {
        public String Name { get; set; }
        public String AppHeader { get; set; }

        public string GUID { get; set; }
        public string GroupName { get; set; }
        public string AppLocation { get; set; }
        public string Company { get; set; }

        public string Developer { get; set; }

        public string Website { get; set; }
        public string Copyright { get; set; }

        public bool AboutMenuEnable { get; set; }

        public String DarkThemeName { get; set; }
        public String LightThemeName { get; set; }
        public List<SensorConfiguration> SupportedSensors { get; set; }

    }
}
