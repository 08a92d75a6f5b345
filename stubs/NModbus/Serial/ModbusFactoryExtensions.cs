// Stand-in for the CreateRtuMaster extension of the NModbus.Serial package.
namespace NModbus.Serial
{
    public static class ModbusFactoryExtensions
    {
        /// <summary>A Modbus RTU master talking through the given stream resource.</summary>
        public static IModbusMaster CreateRtuMaster(this IModbusFactory factory, IStreamResource streamResource)
        {
            return new ModbusMaster(new ModbusRtuTransport(streamResource));
        }
    }
}
