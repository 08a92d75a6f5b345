/*
 * A plain offset record and a view model that wraps it. Each setter writes through to the record
 * and raises a change for the property it sets.
 */
using MvvM_Helpers.ViewModel;

namespace Sensor_Service_Software.KM.ViewModel
{
    public class ValueOffset
    {
        public string Name { get; set; }
        public float Value { get; set; }
        public ushort Register { get; set; }
        public string Unit { get; set; }
    }

    public class ValueOffsetDataVM : DataViewModel<ValueOffset>
    {
        public ValueOffsetDataVM()
            : base()
        {
            // Each instance gets its own new record, so the properties can be read and set right
            // away.
            Data = new ValueOffset();
        }

        public string Name
        {
            get { return Data.Name; }
            set
            {
                Data.Name = value;
                RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// KmOffsetBaseVM reads this value from, and writes it to, the register given by Register.
        /// </summary>
        public float Value
        {
            get { return Data.Value; }
            set 
            { 
                Data.Value = value;
                RaisePropertyChanged("Value");
            }
        }
        public ushort Register
        {
            get { return Data.Register; }
            set 
            { 
                Data.Register = value;
                RaisePropertyChanged("Register");
            }
        }
        
        public string Unit
        {
            get { return Data.Unit; }
            set
            {
                Data.Unit = value;
                RaisePropertyChanged("Unit");
            }
        }
    }
}
