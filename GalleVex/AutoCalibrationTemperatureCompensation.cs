/*
 * Holds an on/off switch and two temperature-and-factor points for auto-calibration compensation.
 */
using System.Security.AccessControl;

namespace GalleVex
{
    public class AutoCalibrationTemperatureCompensation
    {
        /// <summary>
        /// Off by default.
        /// </summary>
        public bool Enable = false;

        public float TempLow = 20;
        public float FactorLow = 0.2f;

        public float TempHigh = 50;
        public float FactorHigh = 1.0f;
    }
}
