/*
 * Customer-specific identification fields and a view model that exposes them as bindable
 * properties. Each setter writes directly into the wrapped record and raises a change notice.
 */
using CsControlsLib;
using MvvM_Helpers.ViewModel;
using ModbusLib;
using SensorData;
using Sensor_Service_Software.KM;
using Sensor_Service_Software.Model;
using Utilities;
using static Utilities.ExceptionHandler;

namespace Sensor_Service_Software.Sensor
{
    public class CustomerSpecificData
    {
        public string CustomerSerial { get; set; }
        public string MaterialNumber { get; set; }
        /// <summary>
        /// CS_Sensor.GetCustomerSpecificData fills only the serial and material number, so this
        /// field is not set there.
        /// </summary>
        public string MaxPressure { get; set; }
    }

    public class CustomerSpecificDataVM : DataViewModel<CustomerSpecificData>
    {
        public CustomerSpecificDataVM()
        {
            // Starts with an empty record so the pass-through getters have an object to read from.
            Data = new CustomerSpecificData();
        }

        public string CustomerSerial
        {
            get { return Data.CustomerSerial; }
            set { Data.CustomerSerial = value; RaisePropertyChanged("CustomerSerial"); }
        }

        public string MaterialNumber
        {
            get { return Data.MaterialNumber; }
            set { Data.MaterialNumber = value; RaisePropertyChanged("MaterialNumber"); }
        }

        public string MaxPressure
        {
            get { return Data.MaxPressure; }
            set { Data.MaxPressure = value; RaisePropertyChanged("MaxPressure"); }
        }
    }
}
