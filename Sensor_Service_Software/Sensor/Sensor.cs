/*
 * Saved unit selections keyed by value name. CS_Sensor.GetValueUnitSettings produces them, and the
 * CS_Sensor constructors read them back to preselect each value's unit.
 */
using CsControlsLib;
using ModbusLib;
using SensorData;
using System;
using System.CodeDom;
using System.Collections.Generic;
using Utilities;

namespace Sensor_Service_Software.Sensor
{
    public class ValueSetting
    {
        public String Name { get; set; }
        /// <summary>
        /// Position in the value's RegisterUnitList; on load, a negative number is treated as 0.
        /// </summary>
        public Int32 UnitIndex { get; set; }
    }

    public class ValueUnitSetting
    {
        public UInt32 Signature { get; set; }
        public List<ValueSetting> DisplayValuesSettings { get; set; } = new List<ValueSetting>();
        public List<ValueSetting> ActualValuesSettings { get; set; } = new List<ValueSetting>();
        public List<ValueSetting> ExtendedValuesSettings { get; set; } = new List<ValueSetting>();
    }
}
