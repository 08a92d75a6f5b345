/*
 * Oil definitions as plain data: a named oil carries one parameter set of A, B and a temperature.
 * OilParameterModel wraps the OilParameter held in the base class's Data and forwards each
 * property to it. It raises a change notification on every write so that bound views update.
 */
using System;
using MvvM_Helpers.ViewModel;

namespace Sensor_Service_Software.FO5xx.Model
{
    public class OilParameter
    {
        public OilParameter(float a, float b, float temperature)
        {
            A = a;
            B = b;
            Temperature = temperature;
        }

        public float A { get; set; }
        public float B { get; set; }
        public float Temperature { get; set; }
    }

    public class Oil
    {
        public Oil() { }

        public String Name { get; set; }
        public OilParameter Parameter { get; set; }
    }

    public class OilParameterModel : DataViewModel<OilParameter>
    {
        public OilParameterModel() : base() { }
       
        public float A
        {
            get { return Data.A; }
            set { Data.A = value; RaisePropertyChanged("A"); }
        }
        public float B
        {
            get { return Data.B; }
            set { Data.B = value; RaisePropertyChanged("B"); }
        }
        public float Temperature
        {
            get { return Data.Temperature; }
            set { Data.Temperature = value; RaisePropertyChanged("Temperature"); }
        }
    }
}
