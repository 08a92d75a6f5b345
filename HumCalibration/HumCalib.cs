using System;

namespace HumCalibration
{
    /// <summary>
    /// Humidity maths of the calibration table.
    /// </summary>
    public static class HumCalib
    {
        /// <summary>
        /// Relative humidity in % (over water) of air at temperature °C whose frost point is
        /// frostP °C. Below 0 °C the frost point is taken over ice, from 0 °C on it is the dew
        /// point over water (Magnus formulas).
        /// </summary>
        public static double CalcRelHum(float temperature, float frostP)
        {
            return 100.0 * (frostP < 0 ? VapourPressureIce(frostP) : VapourPressureWater(frostP)) / VapourPressureWater(temperature);
        }

        /// <summary>
        /// Saturation vapour pressure over water in hPa (Magnus, WMO constants).
        /// </summary>
        private static double VapourPressureWater(double t)
        {
            return 6.112 * Math.Exp(17.62 * t / (243.12 + t));
        }

        /// <summary>
        /// Saturation vapour pressure over ice in hPa (Magnus, WMO constants).
        /// </summary>
        private static double VapourPressureIce(double t)
        {
            return 6.112 * Math.Exp(22.46 * t / (272.62 + t));
        }
    }
}
