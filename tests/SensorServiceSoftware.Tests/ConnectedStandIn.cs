using System;
using ModbusLib;
using SensorStandIn;

namespace SensorServiceSoftware.Tests
{
    /// <summary>
    /// A test class's sensor: the stand-in with the shipped FA510 map, connected over Modbus TCP as the program connects.
    /// </summary>
    public abstract class ConnectedStandIn : IDisposable
    {
        protected readonly StandInSensor _device = new StandInSensor();
        protected readonly CsModbus _modbus;

        protected ConnectedStandIn()
        {
            _modbus = new CsModbus("127.0.0.1", (ushort)_device.StartTcp());
            _modbus.Connect(false);
        }

        public void Dispose()
        {
            _modbus.Dispose();
            _device.Dispose();
        }
    }
}
