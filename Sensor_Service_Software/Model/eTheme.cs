/*
 * Theme choices: light, dark, or follow the system, numbered 0 to 2.
 */
using DevExpress.Xpf.Core;
using MvvmFoundation.Wpf;
using Utilities;

namespace Sensor_Service_Software.Model
{
    public enum eTheme
    {
        Light = 0,
        Dark = 1,
        System = 2
    };
}
