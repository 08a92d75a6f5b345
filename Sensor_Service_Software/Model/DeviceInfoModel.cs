/*
 * Holds one caption and value pair of text, and raises a property change for either one on every
 * assignment, even when the new value is the same.
 */
using MvvmFoundation.Wpf;

namespace Sensor_Service_Software.Model
{
    public class DeviceInfoModel : ObservableObject
    {
        private string _Caption;
        public string Caption
        {
            get { return _Caption; }
            set
            {
                _Caption = value;
                RaisePropertyChanged("Caption");
            }
        }

        private string _Value;
        public string Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                RaisePropertyChanged("Value");
            }
        }
    }
}
