/*
 * Two-float adjustment block: the offset starts at 0 and the response factor starts at 1.0.
 */
namespace OcModbusLib.Data
{
    public class PidCalibrationAdjustment
    {
        public float Offset;
        public float ResponseFactor = 1.0f;
    }
}
