namespace HumCalibration
{
    /// <summary>
    /// One humidity calibration point: sensor temperature, reference frost point, the raw counts
    /// of the sensor (measurement, reference, sensor) and the relative humidity of the point.
    /// </summary>
    public class CalibrationPoint
    {
        public float Temp { get; set; }
        public float FrostP { get; set; }
        public uint CntM { get; set; }
        public uint CntR { get; set; }
        public uint CntS { get; set; }
        public double RelHum { get; set; }

        public CalibrationPoint()
        {
        }

        /// <summary>
        /// The argument order (temp, frostP, cntM, cntR, cntS, relHum) is the one its callers use;
        /// it differs from the wire order of the counts (R, S, M).
        /// </summary>
        public CalibrationPoint(float temp, float frostP, uint cntM, uint cntR, uint cntS, float relHum)
        {
            Temp = temp;
            FrostP = frostP;
            CntM = cntM;
            CntR = cntR;
            CntS = cntS;
            RelHum = relHum;
        }
    }
}
