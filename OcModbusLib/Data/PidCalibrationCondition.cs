/*
 * Four float values that are read and written after the points of a calibration item.
 */
namespace OcModbusLib.Data
{
    public class PidCalibrationCondition
    {
        public float Tref;
        public float PressureReference;
        public float PressureProcess;
        public float LampIntenisityRef;
    }
}
