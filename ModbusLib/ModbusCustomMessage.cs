using NModbus;
using NModbus.Data;
using System;

namespace ModbusLib
{
	/// <summary>
	/// A request with a function code of its own that carries registers like a multiple register
	/// write: start address, register count, byte count, then the registers high byte first. As a
	/// reply it keeps what follows the function code (for a write-like answer, the start address and
	/// the register count).
	/// </summary>
	public class ModbusCustomMessage : IModbusMessage
	{
		private byte[] _data = new byte[0];

		public ModbusCustomMessage()
		{
		}

		public ModbusCustomMessage(byte functionCode, byte slaveAddress, ushort startAddress, RegisterCollection data)
		{
			FunctionCode = functionCode;
			SlaveAddress = slaveAddress;
			byte[] registers = data.NetworkBytes;
			_data = new byte[5 + registers.Length];
			_data[0] = (byte)(startAddress >> 8);
			_data[1] = (byte)startAddress;
			_data[2] = (byte)(data.Count >> 8);
			_data[3] = (byte)data.Count;
			_data[4] = (byte)registers.Length;
			Array.Copy(registers, 0, _data, 5, registers.Length);
		}

		public byte FunctionCode { get; set; }
		public byte SlaveAddress { get; set; }

		public byte[] ProtocolDataUnit
		{
			get
			{
				var pdu = new byte[_data.Length + 1];
				pdu[0] = FunctionCode;
				Array.Copy(_data, 0, pdu, 1, _data.Length);
				return pdu;
			}
		}

		public void Initialize(byte[] frame)
		{
			SlaveAddress = frame[0];
			FunctionCode = frame[1];
			_data = new byte[frame.Length - 2];
			Array.Copy(frame, 2, _data, 0, _data.Length);
		}
	}
}
