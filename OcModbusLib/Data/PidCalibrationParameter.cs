/*
 * Device-wide calibration block: identifier text, selected gas and two float values.
 */
namespace OcModbusLib.Data
{
    public class PidCalibrationParameter
    {
        public string PidIdentifier;
        public uint SelectedGas;
        public float PidZero_mV;
        public float PidTk_mV;
    }
}
