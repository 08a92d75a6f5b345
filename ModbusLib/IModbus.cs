/*
 * Declares the contract shared by the serial RTU and TCP masters. A caller creates the master with
 * InitModbusMaster and opens the link with Connect. Coil and register calls then go to the
 * currently set slave id. The TCP implementation throws NotSupportedException from the baud-rate
 * members.
 */
using NModbus;
using System;

namespace ModbusLib
{
    public interface IModbus : IDisposable
    {
        bool IsEthernetEnabled { get; set; }

        /// <summary>
        /// Must run before any coil or register call, because those calls go through the master
        /// created here; the defaults are 1000 ms timeouts and zero retries.
        /// </summary>
        void InitModbusMaster(int readTimeout = 1000, int writeTimeout = 1000, int retries = 0);
        void Connect();
        bool GetConnectionStatus();

        void SetSlaveId(byte slaveId);
        byte GetSlaveId();

        bool IsClosed();

        void SetBaudrate(int baudrate);
        int GetBaudrate();

        void SetReadTimeout(int timeout);
        int GetReadTimeout();
        void SetWriteTimeout(int timeout);
        int GetWriteTimeout();

        void WriteMultipleRegisters(ushort startAddress, ushort[] data);
        ushort[] ReadHoldingRegisters(ushort startAddress, ushort num);
        bool[] ReadCoils(ushort startAddress, ushort numberOfPoints);
        void WriteSingleCoil(ushort startAddress, bool data);
        void WriteMultipleCoils(ushort startAddress, bool[] data);
        void WriteSingleRegister(ushort startAddress, ushort data);
        TResponse ExecuteCustomMessage<TResponse>(IModbusMessage request) where TResponse : IModbusMessage, new();
    }
}
