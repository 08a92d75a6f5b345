/*
 * Window position, size and state with default values, in the plain form that the window settings
 * view model wraps.
 */
using System.Windows;

namespace Sensor_Service_Software.Model
{
    public class WindowSettingsModel  
    {
        public double Top { get; set; } = 70;
        public double Left { get; set; } = 580;
        public double Height { get; set; } = 990;
        public double Width { get; set; } = 700;

        public WindowState State { get; set; } = WindowState.Normal;

    }


}
