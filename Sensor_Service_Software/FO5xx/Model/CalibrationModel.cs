/*
 * Plain data for a stored calibration: a UInt32 date and a list of raw-to-calibrated float pairs.
 * The list is null until a caller assigns one.
 */
using System;
using System.Collections.Generic;

namespace Sensor_Service_Software.FO5xx.Model
{
    public class CalibrationValueModel
    {
        public CalibrationValueModel() { }

        public CalibrationValueModel(float raw, float calibration)
        {
            Raw = raw;
            Calibration = calibration;
        }

        public float Raw;
        public float Calibration;
    }

    public class CalibrationModel
    {
        public CalibrationModel() { }

        public UInt32 Date;
        public List<CalibrationValueModel> CalibrationValues;
    }
}
