/*
 * Accesses KM sensor registers over CsModbus. It handles floats at addresses the caller gives, a
 * material number stored as a string over eight registers, and a serial number kept as a 32-bit
 * value but exchanged as decimal text. It also decodes a maximum-pressure code held in the low
 * four bits of a register.
 */
using System;
using System.ComponentModel;
using ModbusLib;

namespace Sensor_Service_Software.KM
{
	public class KmModbus
	{
		// modbus interface
		private CsModbus _modbus;

		// modbus adresses
		private const ushort ADR_SERIAL_EVRATO = 12212;
		private const ushort ADR_MATERIAL_NUMBER = 12204;
		private const ushort ADR_MAX_PRESSURE_AND_DP_RANGE = 12201;

		/// <summary>
		/// The numbers match the 4-bit code that GetMaxPressure reads; the descriptions are display
		/// text.
		/// </summary>
		public enum eMaxPressure
        {
            [Description("-1,0 bar")] pressure_minus_1bar = 1,
            [Description("1,6 bar")] pressure_1_6bar = 2,
            [Description("10,0 bar")] pressure_10bar = 3,
            [Description("16,0 bar")] pressure_16bar = 4,
            [Description("50,0 bar")] pressure_50bar = 5,
        };

		public KmModbus(CsModbus modbus)
		{
			_modbus = modbus;
		}

		public float getFloat(ushort address)
		{
			return _modbus.getFloat(address);
		}

		public void setFloat(ushort address, float value)
		{
			_modbus.setFloat(address, value);
		}

        public string GetMaterialNumber()
        {
            ushort[] buffer = _modbus.Interface.ReadHoldingRegisters(ADR_MATERIAL_NUMBER, 8);
            ModbusStreamReader reader = new ModbusStreamReader(buffer, _modbus.WordOrder);
            return reader.ReadString(8);
        }

        public void SetMaterialNumber(string number)
        {
            ModbusStreamWriter writer = new ModbusStreamWriter(_modbus.WordOrder);
            // Uses the same length, 8, as GetMaterialNumber's ReadString and writes back to the
            // same start address.
            writer.Write(number, 8);
            _modbus.Interface.WriteMultipleRegisters(ADR_MATERIAL_NUMBER, writer.GetBuffer());
        }

        public string GetSerialEvrato()
        {
            return _modbus.getU32(ADR_SERIAL_EVRATO).ToString();
        }

        public void SetSerialEvrato(string serial)
        {
            // Convert.ToUInt32 throws on non-numeric or out-of-range text and turns null into 0,
            // before any register is written.
            _modbus.setU32(ADR_SERIAL_EVRATO, Convert.ToUInt32(serial));
        }

        public float GetMaxPressure()
        {
	        float max_pressure = System.Single.NaN;
            ushort register = _modbus.getU16(ADR_MAX_PRESSURE_AND_DP_RANGE);
            // Only the low nibble is used, e.g. register 0x0023 gives code 3, which returns 10.
            // Codes 0 and 6 to 15 leave the result NaN.
            ushort e = (ushort)(register & 0x000F);
            switch((eMaxPressure)e)
            {
                case eMaxPressure.pressure_minus_1bar:
                    max_pressure = -1;
                    break;
                case eMaxPressure.pressure_1_6bar:
                    max_pressure = 1.6f;
                    break;
                case eMaxPressure.pressure_10bar:
                    max_pressure = 10;
                    break;
                case eMaxPressure.pressure_16bar:
                    max_pressure = 16;
                    break;
                case eMaxPressure.pressure_50bar:
                    max_pressure = 50;
                    break;
            }
	        return max_pressure;
        }
	}
}
