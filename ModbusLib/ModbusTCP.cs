/*
 * Drives a Modbus TCP master over a TcpClient. InitModbusMaster opens the socket and creates the
 * master only when the host answers a ping, and Connect does nothing. Each coil or register call
 * first runs checkConnection. When the socket looks closed and the host still pings, it disposes
 * everything and calls InitModbusMaster again with its default timeouts and retries, not the ones
 * passed earlier.
 */
using NModbus;
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ModbusLib
{
	public class ModbusTCP : ModbusBase, IModbus
	{
		private TcpClient _client;
		private string _ipAddress;
		private ushort _port;

		public ModbusTCP(string ipAddress, ushort port, byte slaveId = 1) : base(slaveId)
		{
			_ipAddress = ipAddress;
			_port = port;
			IsEthernetEnabled = true;
		}


		/// <summary>
		/// Reports whether the host answers an ICMP ping, not whether the Modbus socket is open;
		/// any exception from the ping counts as unreachable.
		/// </summary>
		public bool GetConnectionStatus()
		{
			bool pingable = false;

			try
			{
				using Ping pinger = new Ping();
				PingReply reply = pinger.Send(_ipAddress);
				if (reply.Status == IPStatus.Success)
				{
					pingable = true;
				}
			}
			catch (Exception)
			{
				pingable = false;
			}

			return pingable;
		}

		public void InitModbusMaster(int readTimeout = 1000, int writeTimeout = 1000, int retries = 0)
		{
			ModbusFactory factory = new ModbusFactory();


			// When the ping fails, no client or master is created, and _mMaster keeps whatever it
			// held before.
			if (GetConnectionStatus())
			{
				// A client that is still connected is reused; otherwise the TcpClient constructor
				// connects synchronously to the stored address and port.
				if (_client == null || !_client.Connected)
				{
					_client = new TcpClient(_ipAddress, _port);


				}

				// The socket's send timeout gets the write timeout as well as the master's
				// transport.
				_client.Client.SendTimeout = writeTimeout;

				_mMaster = factory.CreateMaster(_client);
				_mMaster.Transport.ReadTimeout = readTimeout;
				_mMaster.Transport.WriteTimeout = writeTimeout;
				_mMaster.Transport.Retries = retries;
			}
		}

		public override void Connect()
		{
			//connection is done via initModbusMaster 
		}

		public void SetBaudrate(int baudrate)
		{
			throw new NotSupportedException();
		}

		public int GetBaudrate()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Returns false when the socket is not readable, or when it is readable with data waiting.
		/// Returns true when no client exists, the socket reports not connected, a peek reads zero
		/// bytes or any step throws.
		/// </summary>
		public bool IsClosed()
		{
			try
			{
				if (_client != null)
				{
					if (_client.Client != null && _client.Client.Connected)
					{
						// A zero-microsecond poll does not block; a readable socket whose peek
						// returns 0 bytes means the peer has closed the connection.
						if (_client.Client.Poll(0, SelectMode.SelectRead) ) 
						{
							byte[] buff = new byte[1];
							if (_client.Client.Receive(buff, SocketFlags.Peek) == 0)
							{
								return true;
							}
							else
							{
								return false;
							}
						}
						return false;
					}
					else
					{
						return true;
					}
				}
				else
				{
					return true;
				}
			}
			catch
			{
				return true;
			}

		}


		private void fastClose()
		{
			try
			{
				if (_client != null)
				{
					Socket s = _client.Client;
					// Lingering is disabled so that Close returns without waiting for unsent data.
					_client.LingerState = new LingerOption(false, 0);

					//if socket is connected, close stream
					if (s.Connected)
						_client.GetStream().Close();


					_client.Close();

				}

			}
			catch (Exception)
			{
				//if connection fails then ignore the exception on close
			}


		}

		/// <summary>
		/// Every exception is swallowed here, so a failed reconnect surfaces as the following
		/// _mMaster call failing.
		/// </summary>
		private void checkConnection()
		{
			try
			{
				if (IsClosed())
				{
					if (GetConnectionStatus()) // is the device pinngable
					{

						if (_client != null)
						{
							// Closes the old client and disposes the old master before
							// InitModbusMaster replaces them.
							Dispose();
						}

						InitModbusMaster();
					}

				}
			}
			catch
			{
			}
		}


		public override void WriteMultipleRegisters(ushort startAddress, ushort[] data)
		{
			checkConnection();
			_mMaster.WriteMultipleRegisters(_slaveId, startAddress, data);
		}

		public override ushort[] ReadHoldingRegisters(ushort startAddress, ushort num)
		{
			checkConnection();
			return _mMaster.ReadHoldingRegisters(_slaveId, startAddress, num);
		}

		public override bool[] ReadCoils(ushort startAddress, ushort numberOfPoints)
		{
			checkConnection();
			return _mMaster.ReadCoils(_slaveId, startAddress, numberOfPoints);
		}

		public override void WriteSingleCoil(ushort startAddress, bool data)
		{
			checkConnection();
			_mMaster.WriteSingleCoil(_slaveId, startAddress, data);
		}

		public override void WriteMultipleCoils(ushort startAddress, bool[] data)
		{
			checkConnection();
			_mMaster.WriteMultipleCoils(_slaveId, startAddress, data);
		}

		public override void WriteSingleRegister(ushort startAddress, ushort data)
		{
			checkConnection();
			_mMaster.WriteSingleRegister(_slaveId, startAddress, data);
		}

		/// <summary>
		/// The fields are not cleared after disposal, so later calls still see the disposed client
		/// and master objects.
		/// </summary>
		public override void Dispose()
		{
			fastClose();

			if (_client != null)
			{
				if (_client.Client?.Connected == true)
				{
					_client.Client.Close(); 
				}

				_client.Client?.Dispose(); 
				_client.Dispose();
			}


			if (_mMaster != null)
				_mMaster.Dispose();
		}
	}
}
