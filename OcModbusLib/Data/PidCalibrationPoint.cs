/*
 * One raw reading and its reference value within a calibration item.
 */
namespace OcModbusLib.Data
{
    public class PidCalibrationPoint
    {
        public float Raw;
        public float Reference;
    }
}
