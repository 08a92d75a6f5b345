/*
 * Holds one diagnostic snapshot filled by GetPidDiagnosticData. That method assigns these
 * properties in the order the values sit in the register block, so reordering the declarations
 * here changes nothing, while reordering the reads there shifts every later value.
 */
namespace OcModbusLib.Data
{
    public class PidDiagnosticData
    {
        /// <summary>
        /// Counters, state words and clocks are uint and measurements are float, which matches the
        /// ReadU32 or ReadFloat call each one gets in the decoder.
        /// </summary>
        public uint TimeStamp { get; set; }
        public uint CommandReference { get; set; }
        public uint ValveAndPumpState { get; set; }
        public float JumoPressureP0 { get; set; }
        public float PidVoltage { get; set; }
        public float PidIllumination { get; set; }
        public float PidCurrent { get; set; }
        public float JumoPressureP1 { get; set; }
        public float JumoTemperatureP1 { get; set; }
        public float VolumePollution { get; set; }
        public float VolumePollutionOffset { get; set; }
        public float OilVaporFast { get; set; }
        public float OilVapor { get; set; }
        public float FaGasTemperature { get; set; }
        public float FaGasHumidity { get; set; }
        public float FaGasDewpoint { get; set; }
        public uint StepNumber { get; set; }
        public uint MaximalStep { get; set; }
        public float PidVoltageFiltered { get; set; }
        public uint UTC { get; set; }

        /// <summary>
        /// These six values follow UTC in the register block and are the last ones decoded.
        /// </summary>
        public float OilVaporInternal        { get; set; }
        public float OilVaporNFH             { get; set; }
        public float OilVaporFastClipped     { get; set; }
        public float OilVaporInternalClipped { get; set; }
        public float OilVaporClipped         { get; set; }
        public float PidVoltageRaw           { get; set; }
    }
}
