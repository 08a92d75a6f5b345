// Stand-in for NModbus.ModbusFactory of the NModbus package: builds a Modbus TCP master.
using System.Net.Sockets;

namespace NModbus
{
    public class ModbusFactory : IModbusFactory
    {
        public IModbusMaster CreateMaster(TcpClient client)
        {
            return new ModbusMaster(new ModbusTcpTransport(client));
        }
    }
}
