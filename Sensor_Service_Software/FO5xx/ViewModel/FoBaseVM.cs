/*
 * Base view model that gives each FO5xx view model the FoModbus connection it reads and writes
 * through.
 */
using MvvmFoundation.Wpf;


namespace Sensor_Service_Software.FO5xx.ViewModel
{
    public class FoBaseVM : ObservableObject
    {
        protected FoModbus _sensor;

        public FoBaseVM(FoModbus sensor)
        {
            _sensor = sensor;
        }
    }
}
