/*
 * Holds one calibration slot: a point count, raw/reference pairs, four condition values and ten
 * parameters. The constructor pre-fills 16 points and 10 zeros so that OcModbus can assign values
 * by position without growing the lists.
 */
using System.Collections.Generic;

namespace OcModbusLib.Data
{
    public class PidCalibrationItem
    {
        public uint PointNumber;
        public List<PidCalibrationPoint> Points = new List<PidCalibrationPoint>();
        public PidCalibrationCondition CalibrationCondition = new PidCalibrationCondition();
        public List<float> Parameters = new List<float>();

        public PidCalibrationItem()
        {
            for (int i = 0; i < 16; i++)
            {
                Points.Add(new PidCalibrationPoint());
            }

            for (int i = 0; i < 10; i++)
            {
                Parameters.Add(0f);
            }
        }
    }
}
