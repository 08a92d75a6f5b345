/*
 * Reads typed values in sequence from an array of registers, advancing a cursor by the number of
 * registers each value takes. The word order decides which of two registers becomes the high half
 * of a 32-bit value. Reading past the end of the array throws.
 */
using SensorData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ModbusLib
{
	public class ModbusStreamReader
	{
		private ushort[] _buffer;
		private int _idx;
		private eMbWordOrder _wordOrder;
		public ModbusStreamReader(ushort[] buffer, eMbWordOrder wordOrder)
		{
			_buffer = buffer;
			_wordOrder = wordOrder;
		}

		private FLOAT_UNION Read32BitValue()
		{
			FLOAT_UNION internalValues = new FLOAT_UNION();

			// With CDAB the first register is the low half. Otherwise, for example, [0x4120,
			// 0x0000] gives 0x41200000, which ReadFloat returns as 10.0.
			if (_wordOrder == eMbWordOrder.CDAB)
			{
				internalValues.ushortVal0 = _buffer[_idx++];
				internalValues.ushortVal1 = _buffer[_idx++];
			}
			else
			{
				internalValues.ushortVal1 = _buffer[_idx++];
				internalValues.ushortVal0 = _buffer[_idx++];
			}

			return internalValues;
		}

		public uint ReadU32()
		{
			return Read32BitValue().dwordVal;
		}
		public ushort ReadU16()
		{
			return _buffer[_idx++];
		}

		public float ReadFloat()
		{
			return Read32BitValue().floatVal;
		}




		public string ReadString(int registerLength)
		{
			int registersIdx = _idx;
			List<byte> bytes = new List<byte>();
			for (int i = 0; i < registerLength; i++)
			{
				// Bytes are taken high byte first, and the first zero byte ends the string; e.g.
				// registers [0x4142, 0x4300] with length 2 give "ABC".
				byte v = (byte)(_buffer[registersIdx] >> 8);
				if (v == 0)
					break;

				bytes.Add(v);

				v = (byte)(_buffer[registersIdx] >> 0);
				if (v == 0)
					break;
				bytes.Add(v);
				registersIdx++;
			}

			// The cursor advances by the full field length whatever the string's length, so the
			// next read starts after the field.
			_idx += registerLength;

			return Encoding.UTF8.GetString(bytes.ToArray());
		}
		public DateTime ReadDateTime()
		{
			uint secondsSinceEpoch = ReadU32();
			// The value is unsigned seconds since 1970-01-01 and gives a DateTime of unspecified
			// kind.
			return new DateTime(1970, 1, 1).AddSeconds(secondsSinceEpoch);
		}
		public int GetBufferSize()
		{
			return _buffer.Length;
		}

	}
}
