// Stand-in for the interfaces of the NModbus package (IModbusMaster, IModbusTransport,
// IModbusMessage, IModbusFactory, IStreamResource) and its SlaveException, with only the members
// that ModbusLib calls or that the master below needs.
using System;

namespace NModbus
{
    /// <summary>Timeouts (milliseconds) and retries of a master's link.</summary>
    public interface IModbusTransport : IDisposable
    {
        int ReadTimeout { get; set; }
        int WriteTimeout { get; set; }
        /// <summary>How often a request is sent again after a timeout or a damaged reply.</summary>
        int Retries { get; set; }
    }

    /// <summary>A request or reply: the unit id and the protocol data unit (function code first).</summary>
    public interface IModbusMessage
    {
        byte FunctionCode { get; set; }
        byte SlaveAddress { get; set; }
        /// <summary>Function code followed by the data.</summary>
        byte[] ProtocolDataUnit { get; }
        /// <summary>Fills the message from a received frame: unit id, then the protocol data unit.</summary>
        void Initialize(byte[] frame);
    }

    public interface IModbusMaster : IDisposable
    {
        IModbusTransport Transport { get; }
        ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value);
        void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data);
        void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value);
        void WriteMultipleCoils(byte slaveAddress, ushort startAddress, bool[] data);
        TResponse ExecuteCustomMessage<TResponse>(IModbusMessage request) where TResponse : IModbusMessage, new();
    }

    public interface IModbusFactory
    {
        IModbusMaster CreateMaster(System.Net.Sockets.TcpClient client);
    }

    /// <summary>A byte stream for the RTU master, such as a serial port.</summary>
    public interface IStreamResource : IDisposable
    {
        int ReadTimeout { get; set; }
        int WriteTimeout { get; set; }
        void DiscardInBuffer();
        /// <summary>Reads at least one byte; throws TimeoutException when none comes in time.</summary>
        int Read(byte[] buffer, int offset, int count);
        void Write(byte[] buffer, int offset, int count);
    }

    /// <summary>The slave answered with an exception reply.</summary>
    public class SlaveException : Exception
    {
        public SlaveException(byte slaveAddress, byte functionCode, byte exceptionCode)
            : base($"Slave {slaveAddress} answered function 0x{functionCode:X2} with exception code {exceptionCode}.")
        {
            SlaveExceptionCode = exceptionCode;
        }

        public byte SlaveExceptionCode { get; }
    }
}
