/*
 * Oil types, each carrying display text in a Description attribute, with numeric values 0 to 2
 * fixed explicitly.
 */
using System.ComponentModel;

namespace Sensor_Service_Software.FO5xx.ViewModel
{
    public enum eOilName
    {
        [Description("Transformer")]
        Transformer = 0,
        [Description("Lubrication / Hydraulic")]
        Lubrication = 1,
        [Description("Custom")]
        Custom = 2
    };
}
