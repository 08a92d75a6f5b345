/*
 * Holds the state shared by the serial and TCP masters: the target slave id and the NModbus master
 * created by the subclass. The timeout accessors and ExecuteCustomMessage pass straight through to
 * that master. They only work after the subclass's InitModbusMaster has assigned it.
 * Transport-specific connection handling and the coil and register calls are left to subclasses.
 */
using NModbus;
using System;
using System.IO.Ports;

namespace ModbusLib
{
    public abstract class ModbusBase : IDisposable
    {
        /// <summary>
        /// Read on every request by subclasses, so SetSlaveId redirects all later calls without
        /// reconnecting.
        /// </summary>
        protected byte _slaveId;
        /// <summary>
        /// Left unassigned here; each subclass's InitModbusMaster creates it, and every
        /// pass-through below dereferences it.
        /// </summary>
        protected IModbusMaster _mMaster;

        public bool IsEthernetEnabled { get; set; }

        public ModbusBase(byte slaveId)
        {
            _slaveId = slaveId;
        }

        /// <summary>
        /// Changes the transport of the current master only; a master created later by
        /// InitModbusMaster takes the timeouts passed to that call instead.
        /// </summary>
        public void SetReadTimeout(int timeout)
        {
            _mMaster.Transport.ReadTimeout = timeout;
        }
        public int GetReadTimeout()
        {
            return _mMaster.Transport.ReadTimeout;
        }

        public void SetWriteTimeout(int timeout)
        {
            _mMaster.Transport.WriteTimeout = timeout;
        }
        public int GetWriteTimeout()
        {
            return _mMaster.Transport.WriteTimeout;
        }


        public void SetSlaveId(byte slaveId)
        {
            _slaveId = slaveId;
        }

        public byte GetSlaveId()
        {
            return _slaveId;
        }





        public TResponse ExecuteCustomMessage<TResponse>(IModbusMessage request) where TResponse : IModbusMessage, new()
        {
            return _mMaster.ExecuteCustomMessage<TResponse>(request);
        }

        public abstract void Connect();
        public abstract void WriteMultipleRegisters(ushort startAddress, ushort[] data);
        public abstract ushort[] ReadHoldingRegisters(ushort startAddress, ushort num);
        public abstract bool[] ReadCoils(ushort startAddress, ushort numberOfPoints);
        public abstract void WriteSingleCoil(ushort startAddress, bool data);
        public abstract void WriteMultipleCoils(ushort startAddress, bool[] data);
        public abstract void WriteSingleRegister(ushort startAddress, ushort data);
        public abstract void Dispose();

    }




}
