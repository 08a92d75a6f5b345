/*
 * Fills the shared offset list with the user offset registers and then reads their current values.
 * Temperature and Pressure are always added; Humidity is added only for a KM_51.
 */
using SensorData;

namespace Sensor_Service_Software.KM.ViewModel
{
    public class KmUserOffsetsVM : KmOffsetBaseVM
    {
        /// <summary>
        /// The addresses are two apart, one 32-bit float of two registers each.
        /// </summary>
        private const ushort ADR_TEMPERTURE_USER_OFFSET =	0x0842;
        private const ushort ADR_PRESSURE_USER_OFFSET = 		0x0844;
		private const ushort ADR_HUMIDITY_USER_OFFSET = 	0x0846;

        public KmUserOffsetsVM(KmModbus modbus, uint codeSignature) : base(modbus)
        {
            Offsets.Clear();
            Offsets.Add(new ValueOffsetDataVM() { Name = "Temperature", Register = ADR_TEMPERTURE_USER_OFFSET, Unit = "K" });
            Offsets.Add(new ValueOffsetDataVM() { Name = "Pressure", Register = ADR_PRESSURE_USER_OFFSET, Unit = "hPa" });
            if (SensorType.GetType(codeSignature) == eType.KM_51)
            {
                Offsets.Add(new ValueOffsetDataVM() { Name = "Humidity", Register = ADR_HUMIDITY_USER_OFFSET, Unit = "%" });
            }
            // Runs after the list is complete, so every entry gets its device value.
            GetOffsets();
        }
    }
}
