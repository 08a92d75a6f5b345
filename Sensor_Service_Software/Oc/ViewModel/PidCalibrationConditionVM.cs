/*
 * Wraps a PidCalibrationCondition for binding. Each of its four float properties writes through to
 * Data and then raises a change notification. The constructor creates Data, so the properties can
 * be read before any device data is loaded.
 */
using MvvM_Helpers.ViewModel;
using OcModbusLib.Data;

namespace Sensor_Service_Software.Oc.ViewModel
{
    public class PidCalibrationConditionVM : DataViewModel<PidCalibrationCondition>
    {
        public PidCalibrationConditionVM()
        {
            Data = new PidCalibrationCondition();
        }

        public float Tref
        {
            get { return Data.Tref; }
            set
            {
                Data.Tref = value;
                RaisePropertyChanged("Tref");
            }
        }

        public float PressureReference
        {
            get { return Data.PressureReference; }
            set
            {
                Data.PressureReference = value;
                RaisePropertyChanged("PressureReference");
            }
        }

        public float PressureProcess
        {
            get { return Data.PressureProcess; }
            set
            {
                Data.PressureProcess = value;
                RaisePropertyChanged("PressureProcess");
            }
        }

        /// <summary>
        /// The property name and its notification string are spelled exactly as the member of the
        /// data class. The string must equal the property name, or bindings to it will not refresh.
        /// </summary>
        public float LampIntenisityRef
        {
            get { return Data.LampIntenisityRef; }
            set
            {
                Data.LampIntenisityRef = value;
                RaisePropertyChanged("LampIntenisityRef");
            }
        }
    }
}
