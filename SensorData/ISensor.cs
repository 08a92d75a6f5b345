/*
 * Contract for a connectable sensor that exposes its factory data as a view model and as a
 * dictionary, plus its current readings as tuples.
 */
using Network.ViewModel;
using System;
using System.Collections.Generic;

namespace SensorData
{

    public interface ISensor
    {
        FactoryDataVM FactoryData { get; set; }
        bool Connect(bool useDefaultSettings);
        void Disconnect();
        Dictionary<string, object> GetFactoryData();
        List<Tuple<string, float, string, string>> GetActualValues();
    }


}
