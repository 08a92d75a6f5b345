/*
 * Settings type from Utilities holding a list of calibration points and one separate calibration
 * point.
 */
using System.Collections.ObjectModel;
using Utilities;

namespace Sensor_Service_Software.FA5xx.Model
{
    public class CalPointSettings: Settings<CalPointSettings>
    {
        public ObservableCollection<SensorCalibrationPoint> CalPointList;

        public SensorCalibrationPoint TempCalPoint;
    }
}
