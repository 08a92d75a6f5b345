/*
 * Base view model that gives each KM view model the KmModbus connection it reads and writes
 * through.
 */
using MvvmFoundation.Wpf;


namespace Sensor_Service_Software.KM.ViewModel
{
    public class KmBaseVM : ObservableObject
    {
        protected KmModbus _sensor;

        public KmBaseVM(KmModbus sensor)
        {
            _sensor = sensor;
        }
    }
}
