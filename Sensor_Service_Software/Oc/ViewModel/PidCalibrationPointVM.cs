/*
 * Wraps a PidCalibrationPoint so its Raw and Reference floats can be bound. Each setter writes to
 * Data and then raises a notification. The constructor creates Data, so the getters work before
 * any device data is loaded.
 */
using MvvM_Helpers.ViewModel;
using OcModbusLib.Data;

namespace Sensor_Service_Software.Oc.ViewModel
{
    public class PidCalibrationPointVM : DataViewModel<PidCalibrationPoint>
    {
        public PidCalibrationPointVM()
        {
            Data = new PidCalibrationPoint();
        }

        public float Raw
        {
            get { return Data.Raw; }
            set
            {
                Data.Raw = value;
                RaisePropertyChanged("Raw");
            }
        }

        public float Reference
        {
            get { return Data.Reference; }
            set
            {
                Data.Reference = value;
                RaisePropertyChanged("Reference");
            }
        }
    }
}
