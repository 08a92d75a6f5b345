/*
 * Base for these sensor view models: keeps the sensor they read and write through, plus a theme
 * only the second constructor sets.
 */
using DevExpress.Xpf.Core;
using GalleVex;
using MvvmFoundation.Wpf;

namespace Sensor_Service_Software.FA5xx.ViewModel
{
    public class FaBaseVM :ObservableObject
    {
        protected NorveMex _sensor;
        protected Theme _selectedTheme;

        public FaBaseVM(NorveMex sensor)
        {
            this._sensor = sensor;
        }

        public FaBaseVM(NorveMex sensor, Theme selectedTheme)
        {
            this._sensor = sensor;
            this._selectedTheme = selectedTheme;
        }
    }
}
