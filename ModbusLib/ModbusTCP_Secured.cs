/*
 * Adds the same serialization as ModbusSerial_Secured to the TCP master. Each coil or register
 * call takes a shared Semaphore, runs the base call and sleeps a fixed time before releasing it.
 * The base calls run checkConnection, so any reconnect also happens while the semaphore is held.
 * Connect and InitModbusMaster are not overridden and take no semaphore.
 */
using NModbus;
using System.Threading;

namespace ModbusLib
{
	public class ModbusTCP_Secured : ModbusTCP
	{

		/// <summary>
		/// Milliseconds held after every guarded call, so the next holder sending on the same
		/// semaphore waits at least this long after the previous transaction.
		/// </summary>
		const int wait_time = 10;
		private Semaphore _semaphore;

		public ModbusTCP_Secured(string ipAddress, ushort port, Semaphore semaphore, byte slaveId = 1) :	base(ipAddress,port, slaveId)
		{
			_semaphore = semaphore;
		}

		public override void WriteMultipleRegisters(ushort startAddress, ushort[] data)
		{
			try
			{
				// With a count of one, only one instance sharing this semaphore talks to its
				// device at a time; finally returns the count even when the call throws.
				_semaphore.WaitOne();
				base.WriteMultipleRegisters(startAddress, data);
			}
			finally {
				Thread.Sleep(wait_time);
				_semaphore.Release();
			}
		}

		public override ushort[] ReadHoldingRegisters(ushort startAddress, ushort numberOfPoints)
		{
			try
			{
				_semaphore.WaitOne();
				return base.ReadHoldingRegisters(startAddress, numberOfPoints);
			}
			finally
			{
				Thread.Sleep(wait_time);
				_semaphore.Release();
			}
		}

		public override bool[] ReadCoils(ushort startAddress, ushort numberOfPoints)
		{
			try
			{
				_semaphore.WaitOne();
				return base.ReadCoils(startAddress, numberOfPoints);
			}
			finally
			{
				Thread.Sleep(wait_time);
				_semaphore.Release();
			}
		}

		public override void WriteSingleCoil(ushort startAddress, bool data)
		{
			try
			{
				_semaphore.WaitOne();
				base.WriteSingleCoil(startAddress, data);
			}
			finally
			{
				Thread.Sleep(wait_time);
				_semaphore.Release();
			}
		}

		public override void WriteMultipleCoils(ushort startAddress, bool[] data)
		{
			try
			{
				_semaphore.WaitOne();
				base.WriteMultipleCoils(startAddress, data);
			}
			finally
			{
				Thread.Sleep(wait_time);
				_semaphore.Release();
			}
		}

		public override void WriteSingleRegister(ushort startAddress, ushort data)
		{
			try
			{
				_semaphore.WaitOne();
				base.WriteSingleRegister(startAddress, data);
			}
			finally
			{
				Thread.Sleep(wait_time);
				_semaphore.Release();
			}
		}

	}
}
