/*
 * Drives a Modbus RTU master over a caller-supplied SerialPort. ModbusSerial_Secured wraps each
 * operation in a shared Semaphore and may sleep before releasing it. Call InitModbusMaster, then
 * Connect to open the port, then the coil and register calls. Only Connect and the six coil and
 * register operations take the semaphore.
 */
using NModbus;
using NModbus.Serial;
using System.IO.Ports;
using System.Threading;

namespace ModbusLib
{
	internal class ModbusSerial : ModbusBase, IModbus
	{
		/// <summary>
		/// Supplied by the caller, but Dispose closes and disposes it, so this object owns the port
		/// from construction on.
		/// </summary>
		private SerialPort _serialPort;
		public ModbusSerial(SerialPort serialPort, byte slaveId) : base(slaveId)
		{
			_serialPort = serialPort;
			IsEthernetEnabled = false;
		}

		public void InitModbusMaster(int readTimeout = 1000, int writeTimeout = 1000, int retries = 0)
		{
			IModbusFactory factory = new ModbusFactory();
			// The adapter lets the RTU master read and write through the port; creating the master
			// does not open the port, which is left to Connect.
			SerialPortAdapter streamResource = new SerialPortAdapter(_serialPort);
			_mMaster = factory.CreateRtuMaster(streamResource);
			_mMaster.Transport.ReadTimeout = readTimeout;
			_mMaster.Transport.WriteTimeout = writeTimeout;
			_mMaster.Transport.Retries = retries;

		}

		public override void Connect()
		{
			if (!_serialPort.IsOpen)
			{
				_serialPort.Open();
			}
			else
			{
				// An already open port is closed and reopened rather than left as is, so Connect
				// always ends with a freshly opened port.
				_serialPort.Close();
				_serialPort.Open();
			}
		}

		public void SetBaudrate(int baudrate)
		{
			// The port is closed before BaudRate is changed, and it is always opened afterwards,
			// even if it was closed when this was called.
			if (_serialPort.IsOpen)
				_serialPort.Close();

			_serialPort.BaudRate = baudrate;
			_serialPort.Open();
		}

		public int GetBaudrate()
		{
			return _serialPort.BaudRate;
		}

		public bool GetConnectionStatus()
		{
			return _serialPort.IsOpen;
		}
		public bool IsClosed()
		{
			return !_serialPort.IsOpen;
		}







		public override void WriteMultipleRegisters(ushort startAddress, ushort[] data)
		{
			_mMaster.WriteMultipleRegisters(_slaveId, startAddress, data);
		}

		public override ushort[] ReadHoldingRegisters(ushort startAddress, ushort num)
		{
			return _mMaster.ReadHoldingRegisters(_slaveId, startAddress, num);
		}

		public override bool[] ReadCoils(ushort startAddress, ushort numberOfPoints)
		{
			return _mMaster.ReadCoils(_slaveId, startAddress, numberOfPoints);
		}

		public override void WriteSingleCoil(ushort startAddress, bool data)
		{
			_mMaster.WriteSingleCoil(_slaveId, startAddress, data);
		}

		public override void WriteMultipleCoils(ushort startAddress, bool[] data)
		{
			_mMaster.WriteMultipleCoils(_slaveId, startAddress, data);
		}

		public override void WriteSingleRegister(ushort startAddress, ushort data)
		{
			_mMaster.WriteSingleRegister(_slaveId, startAddress, data);
		}

		public override void Dispose()
		{

			// The master is disposed first, then the port is closed and disposed, so no master
			// outlives its port.
			if (_mMaster != null)
				_mMaster.Dispose();

			if (_serialPort.IsOpen)
				_serialPort.Close();

			_serialPort.Dispose();
		}
	}









	internal class ModbusSerial_Secured : ModbusSerial
	{

		/// <summary>
		/// Each guarded call takes one count before touching the line and returns it in finally.
		/// With a count of one, instances sharing this semaphore run their transactions one at a
		/// time.
		/// </summary>
		private Semaphore _semaphore;
		/// <summary>
		/// Milliseconds to sleep after each guarded call while still holding the semaphore; zero or
		/// less skips the sleep.
		/// </summary>
		private int _wait_time;
		public ModbusSerial_Secured(SerialPort serialPort, Semaphore semaphore, int wait_time, byte slaveId) : base(serialPort, slaveId)
		{
			_semaphore = semaphore;
			_wait_time = wait_time;
		}

		/// <summary>
		/// Runs from finally, so the count is returned even when the Modbus call throws. The sleep
		/// comes before Release, so the next holder starts at least _wait_time after this call
		/// ends.
		/// </summary>
		private void wait()
		{
			if (_wait_time > 0)
				Thread.Sleep(_wait_time);

			_semaphore.Release();
		}


		public override void Connect()
		{
			try
			{
				_semaphore.WaitOne();
				base.Connect();
			}
			finally
			{
				wait();
			}
		}
		public override void WriteMultipleRegisters(ushort startAddress, ushort[] data)
		{
			try
			{
				_semaphore.WaitOne();
				base.WriteMultipleRegisters(startAddress, data);
			}
			finally
			{
				wait();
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
				wait();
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
				wait();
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
				wait();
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
				wait();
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
				wait();
			}
		}
	}
}
