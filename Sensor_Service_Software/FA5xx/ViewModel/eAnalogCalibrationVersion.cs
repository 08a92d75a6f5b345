/*
 * Selects which analog calibration version applies: old, new, or both.
 */
using GalleVex;

namespace Sensor_Service_Software.FA5xx.ViewModel
{
    public enum eAnalogCalibrationVersion { Old, New, Both };
}
