/*
 * Translates FO5xx calibration data and oil parameters between model objects and Modbus holding
 * registers, using the shared CsModbus interface. Each read fetches a fixed block of registers and
 * decodes it in order with a ModbusStreamReader. Each write encodes the fields in the same order
 * with a ModbusStreamWriter and sends them in one multi-register write. Both directions use the
 * connection's word order, so they agree on the layout.
 */
using System;
using System.Collections.Generic;
using ModbusLib;
using Sensor_Service_Software.FO5xx.Model;

namespace Sensor_Service_Software.FO5xx
{
    public class FoModbus
    {
        private CsModbus _modbus;

        /// <summary>
        /// Start of the calibration block: a 32-bit date and a 32-bit count, then Raw/Calibration
        /// float pairs.
        /// </summary>
        private const ushort ADR_CALIBRATION = 0xF230;
        private const ushort ADR_OIL_PARAMETER = 5000;
        private const ushort CNT_OIL_PARAMETER = 6;

        public FoModbus(CsModbus modbus)
        {
            _modbus = modbus;


        }

        public CalibrationModel GetCalibration()
        {
            CalibrationModel model = new CalibrationModel();
            List<CalibrationValueModel> values = new List<CalibrationValueModel>();

            // 44 registers cover the whole block: two 32-bit fields take 4 registers, and ten
            // float pairs take 10 × 4 = 40.
            ushort[] buffer = _modbus.Interface.ReadHoldingRegisters(ADR_CALIBRATION, 44);
            ModbusStreamReader reader = new ModbusStreamReader(buffer, _modbus.WordOrder);

            model.Date = reader.ReadU32();
            uint count = reader.ReadU32();
            // The count read from the device decides how many pairs are decoded, at most the ten
            // that the block holds.
            for(int i = 0; i < Math.Min(count, 10u); i++)
            {
                CalibrationValueModel value = new CalibrationValueModel
                {
                    Raw = reader.ReadFloat(),
                    Calibration = reader.ReadFloat(),
                };
                values.Add(value);
            }

            model.CalibrationValues = values;
            return model;
        }

        public void SetCalibration(CalibrationModel calibration)
        {
            ModbusStreamWriter writer = new ModbusStreamWriter(_modbus.WordOrder);

            writer.Write(calibration.Date);
            writer.Write((uint)calibration.CalibrationValues.Count);
            // Follows the layout GetCalibration reads: the date, the count, then one Raw and one
            // Calibration float per entry, written from the same start address.
            foreach (CalibrationValueModel value in calibration.CalibrationValues)
            {
                writer.Write(value.Raw);
                writer.Write(value.Calibration);
            }
            _modbus.Interface.WriteMultipleRegisters(ADR_CALIBRATION, writer.GetBuffer());
        }

        public void setOilParameter(OilParameter set)
        {
            ModbusStreamWriter writer = new ModbusStreamWriter(_modbus.WordOrder);
            writer.Write(set.A);
            writer.Write(set.B);
            writer.Write(set.Temperature);
            _modbus.Interface.WriteMultipleRegisters(ADR_OIL_PARAMETER, writer.GetBuffer());
        }

        public OilParameter getOilParameter()
        {
            // Six registers hold three 32-bit floats, decoded in the order A, B, Temperature in
            // which setOilParameter writes them.
            ushort[] buffer = _modbus.Interface.ReadHoldingRegisters(ADR_OIL_PARAMETER, CNT_OIL_PARAMETER);
            ModbusStreamReader reader = new ModbusStreamReader(buffer, _modbus.WordOrder);
            return new OilParameter(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());
        }
    }
}
