/*
 * Builds a register array by appending typed values in the same layout that ModbusStreamReader
 * reads. A 32-bit value takes two registers, ordered by the word order. A string takes a fixed
 * number of registers, and a date is stored as 32-bit seconds since 1970. GetBuffer returns a new
 * array holding the registers written so far.
 */
using SensorData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ModbusLib
{
	public class ModbusStreamWriter
	{

		private eMbWordOrder _wordOrder;
		List<ushort> _buffer;
		public ModbusStreamWriter( eMbWordOrder wordOrder)
		{
			_wordOrder = wordOrder;
			_buffer = new List<ushort>();
		}


		public void Write32BitValue(FLOAT_UNION data)
		{
			// CDAB writes the low half first; any other order writes the high half first, matching
			// the reader.
			if (_wordOrder == eMbWordOrder.CDAB)
			{
				Write(data.ushortVal0);
				Write(data.ushortVal1);
			}
			else
			{
				Write(data.ushortVal1);
				Write(data.ushortVal0);
			}

		}

		public void  Write(float data)
		{
			FLOAT_UNION internalValues = new FLOAT_UNION { floatVal = data };
			Write32BitValue(internalValues);
		}

		public void Write(uint data)
		{
			FLOAT_UNION internalValues = new FLOAT_UNION { dwordVal = data}; 
			Write32BitValue(internalValues);
		}

		public void Write(ushort []data)
		{

			foreach (var registerData in data)
				Write(registerData);
		}

		public void Write(ushort data)
		{
			_buffer.Add(data);
		}


		public ushort[] GetBuffer()
		{
			return _buffer.ToArray();
		}

		public int GetBufferSize()
		{
			return _buffer.Count;
		}


		public void Write(string str , int registerLength)
		{
			//each modbus register is 16bit/2byte
			//so 5 registers is 10 bytes
			int maxStringSize = registerLength * 2; 
			// The check counts UTF-8 bytes, not characters, so a multibyte character uses more
			// than one of the two bytes per register.
			if (Encoding.UTF8.GetByteCount(str) > maxStringSize)
				throw new Exception("string does not fit in registers");

			List<byte> bytes =Encoding.UTF8.GetBytes(str).ToList();
			// Zero padding to exactly registerLength*2 bytes makes the loop below emit exactly
			// registerLength registers; e.g. "ABC" in 2 registers becomes 0x4142, 0x4300.
			for (int i = bytes.Count; i < maxStringSize; i++)//pad it with zeroes
				bytes.Add(0);


			// The byte count is always even after padding, so bytes[i+1] exists; each pair goes
			// high byte first.
			for(int i = 0;i<bytes.Count; i += 2)
				Write( (ushort)( (bytes[i] << 8 )| bytes[i+1]) );
		}

		public void Write(DateTime date)
		{
			DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
			TimeSpan timeSpan = date - epoch;
			// Convert.ToInt64 rounds the fractional seconds to the nearest whole second before the
			// value is stored as 32 bits.
			uint secondsSinceEpoch = (uint)Convert.ToInt64(timeSpan.TotalSeconds);

			Write(secondsSinceEpoch);
		}
	}
}
