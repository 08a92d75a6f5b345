/*
 * Exposes a device's Modbus holding registers as typed calls: identity values, 15 calibration
 * slots with descriptors, shared calibration parameters, an offset and response-factor adjustment,
 * local time and a block of diagnostic readings. A block read fills a ModbusStreamReader from
 * ReadHoldingRegisters and pulls values off it in layout order. A block write appends the same
 * values in the same order to a ModbusStreamWriter and sends its buffer with
 * WriteMultipleRegisters. Both directions use the word order of the wrapped CsModbus. All traffic
 * goes through that one CsModbus, which Connect sets up and Dispose disposes.
 */
using ModbusLib;
using OcModbusLib.Data;
using SensorData;
using System;
using System.IO.Ports;

namespace OcModbusLib
{
    public class OcModbus : IDisposable
    {
        // ReadOnly information
        const ushort MOD_ADR_SERIAL_NUMBER = 30000;
        const ushort MOD_ADR_SW_VERSION = 30002;
        const ushort MOD_ADR_HW_VERSION = 30004;
        const ushort MOD_ADR_PROD_CODE = 30006;
        const ushort MOD_ADR_PROD_DATE = 30008;
        const ushort MOD_ADR_CAL_DATE = 30010;
        const ushort MOD_ADR_PART_NUMBER = 30012;

        /// <summary>
        /// Slot indices run from 0 to 14. Every slot method throws IndexOutOfRangeException for an
        /// index of 15 or more, before any register traffic.
        /// </summary>
        const ushort MAX_CALIB_ITEMS     = 15;

        // Calibration read/write
        const ushort MOD_ADR_CALIB_DESCR = 31000;
        const ushort MOD_ADR_CALIB_PARAM = 30500;
        /// <summary>
        /// The slot index is added to this base without scaling, so slot 2 is requested at 32002,
        /// and each request reads or writes a 90-register item.
        /// </summary>
        const ushort MOD_ADR_CALIB_ITEM = 32000;
        /// <summary>
        /// The clear, copy, lock and unlock addresses each receive a single 32-bit argument that
        /// names slots.
        /// </summary>
        const ushort MOD_ADR_CLEAR_CALIB = 33000;
        const ushort MOD_ADR_COPY_CALIB = 33002;
        const ushort MOD_ADR_LOCK_CALIB = 33004;
        const ushort MOD_ADR_UNLOCK_CALIB = 33006;
        const ushort MOD_ADR_CALIB_ADJUST = 33500;

        // PID diagnostic data
        const ushort MOD_ADR_PID_DIAGNOSTIC_DATA = 0x4E20;//20000; 
        const ushort MOD_ADR_PID_DIAGNOSTIC_DATA_REG_COUNT = 26; //including TimeStamp

        // Measured data inside the opcsense
        const ushort MOD_ADR_PID_VOLTAGE = 20008;
        /// <summary>
        /// Both single-value addresses fall inside the diagnostic block. With two registers per
        /// value, PidVoltage is value 4 at 20000 + 4*2 = 20008, and PidVoltageFiltered is value 18
        /// at 20000 + 18*2 = 20036.
        /// </summary>
        const ushort MOD_ADR_PID_VOLTAGE_FILTERED = 20036;

        /// <summary>
        /// Target of synchronizeLocalTime.
        /// </summary>
        const ushort MOD_ADR_LOCAL_TIME = 0x0BBA; // 3002

        /// <summary>
        /// Wrapped Modbus master; every register access and Dispose go through it.
        /// </summary>
        private CsModbus _modbus;
        /// <summary>
        /// Only the port-name constructor sets this field, and it creates the port itself; the
        /// other constructors leave it null.
        /// </summary>
        private SerialPort _serialPort;

        /// <summary>
        /// Uses the given CsModbus as it is, including its word order.
        /// </summary>
        public OcModbus(CsModbus modbus)
        {
            _modbus = modbus;
        }

        /// <summary>
        /// Builds a CsModbus over the caller's port with ABCD word order; id defaults to 1 and is
        /// passed straight to CsModbus.
        /// </summary>
        public OcModbus(SerialPort serialPort, byte id = 1) {
            _modbus = new CsModbus(serialPort, id, eMbWordOrder.ABCD);
        }

        public OcModbus(string comPort, byte id = 1) {
            // Constructing the SerialPort does not open it; the port is configured for 19200 baud,
            // even parity and 8 data bits, with SerialPort's default of one stop bit.
            _serialPort     = new SerialPort(comPort, 19200, Parity.Even, 8);
            _modbus         = new CsModbus(_serialPort, id, eMbWordOrder.ABCD);
        }

        /// <summary>
        /// Connects the wrapped interface first and then initializes it as Modbus master; every
        /// register call below goes through this interface.
        /// </summary>
        public void Connect()
        {
            _modbus.Interface.Connect();
            _modbus.Interface.InitModbusMaster(1000, 1000, 0);
        }

        /// <summary>
        /// Reads the serial number as a probe and returns true on success. Any exception from the
        /// read is rethrown unchanged, so the caller sees a failure as the exception and false is
        /// never returned.
        /// </summary>
        public bool TestConnection()
        {
            bool answer = false;
            try {
                getPidSerial();
                answer = true;
            }
            catch (Exception) {
                throw;
            }
            return answer;
        }

        // Factory lock ---------------------
        public void setFactoryMode() {
            _modbus.setFactoryMode();
        }

        public void quitFactoryMode() {
            _modbus.quitFactoryMode();
        }

        // Setters
        public void setPidProductionCode(string value) {
            // Convert.ToUInt32 parses decimal text. Non-numeric text throws FormatException,
            // negative values or values above 4294967295 throw OverflowException, and null becomes
            // 0. The serial and part-number setters below parse the same way.
            _modbus.setU32(MOD_ADR_PROD_CODE, Convert.ToUInt32(value));
        }

        public void setPidSerial(string value) {
            _modbus.setU32(MOD_ADR_SERIAL_NUMBER, Convert.ToUInt32(value));
        }

        public void setPidPartNum(string value) {
            _modbus.setU32(MOD_ADR_PART_NUMBER, Convert.ToUInt32(value));
        }

        public void setPidHwVersion(string value) {
            // CsModbus converts the version text and the result is cast to uint; getPidHwVersion
            // reads the same two registers back through ToVersionString.
            _modbus.setU32(MOD_ADR_HW_VERSION, (uint)_modbus.VersionStringToUlong(value));
        }

        public void setPidProductionDate(DateTime value) {
            // Dates pass through CsModbus.ToUnixtime and are cast to uint for the 32-bit write;
            // the date getters reverse this with ToCSharpTime.
            _modbus.setU32(MOD_ADR_PROD_DATE, (uint)CsModbus.ToUnixtime(value));
        }

        public void setPidCalibrationDate(DateTime value) {
            _modbus.setU32(MOD_ADR_CAL_DATE, (uint)CsModbus.ToUnixtime(value));
        }

        // Getters
        public string getPidProductionCode() {
            // D8 pads to at least eight digits, so 1234 reads back as "00001234". The text can
            // therefore differ from the string given to the setter while still parsing to the same
            // number.
            return _modbus.getU32(MOD_ADR_PROD_CODE).ToString("D8");
        }

        public string getPidSerial() {
            return _modbus.getU32(MOD_ADR_SERIAL_NUMBER).ToString("D8");
        }

        public string getPidPartNum() {
            return _modbus.getU32(MOD_ADR_PART_NUMBER).ToString("D8");
        }

        /// <summary>
        /// The software version has no setter here; both version getters read two registers and let
        /// CsModbus format them.
        /// </summary>
        public string getPidSwVersion() {
            return _modbus.ToVersionString(_modbus.Interface.ReadHoldingRegisters(MOD_ADR_SW_VERSION, 2));
        }

        public string getPidHwVersion() {
            return _modbus.ToVersionString(_modbus.Interface.ReadHoldingRegisters(MOD_ADR_HW_VERSION, 2));
        }

        public DateTime getPidProductionDate() {
            return CsModbus.ToCSharpTime(_modbus.getU32(MOD_ADR_PROD_DATE));
        }

        public DateTime getPidCalDate() {
            return CsModbus.ToCSharpTime(_modbus.getU32(MOD_ADR_CAL_DATE));
        }

        /// <summary>
        /// Reads one 18-register slot descriptor in layout order: the date, the name (length
        /// argument 12), the lock flag, then the calibration type.
        /// </summary>
        public PidCalibrationDescription getPidCalibrationDescription(ushort index)
        {
            if (index >= MAX_CALIB_ITEMS) {
                throw new IndexOutOfRangeException($"The index ({index.ToString()}) excceds the maximum value ({MAX_CALIB_ITEMS.ToString()})");
            }

            // The index is added to the base address without scaling, so slot 3 is read from
            // 31003.
            ModbusStreamReader stream = new ModbusStreamReader(_modbus.Interface.ReadHoldingRegisters((ushort)(MOD_ADR_CALIB_DESCR + index), 18), _modbus.WordOrder);

            // Any nonzero lock word counts as locked, while the setter stores exactly 1 or 0.
            var description = new PidCalibrationDescription {
                Index = index,
                Date = stream.ReadDateTime(),
                Name = stream.ReadString(12),                   
                FactoryLock = stream.ReadU32() != 0,
                CalibrationType = stream.ReadU32()
            };
            // An empty name is replaced with the label "unused", so writing back a descriptor read
            // from an empty slot stores that label as its name.
            if (description.Name == "") description.Name = "unused";

            return description;
        }

        /// <summary>
        /// Writes the fields in the order getPidCalibrationDescription reads them, at the same
        /// per-index address; the slot comes from the index argument, and item.Index is not used.
        /// </summary>
        public void setPidCalibrationDescription(PidCalibrationDescription item, ushort index)
        {
            if (index >= MAX_CALIB_ITEMS) {
                throw new IndexOutOfRangeException($"The index ({index.ToString()}) excceds the maximum value ({MAX_CALIB_ITEMS.ToString()})");
            }

            ModbusStreamWriter stream = new ModbusStreamWriter(_modbus.WordOrder);
            stream.Write(item.Date);
            stream.Write(item.Name, 12);
            stream.Write(item.FactoryLock ? 1u : 0u);
            stream.Write(item.CalibrationType);
            
            _modbus.Interface.WriteMultipleRegisters((ushort)(MOD_ADR_CALIB_DESCR + index), stream.GetBuffer());
        }

        /// <summary>
        /// The parameter block sits at one fixed address with no slot index.
        /// </summary>
        public PidCalibrationParameter getPidCalibrationParameter() {

            ModbusStreamReader stream = new ModbusStreamReader(_modbus.Interface.ReadHoldingRegisters(MOD_ADR_CALIB_PARAM, 18), _modbus.WordOrder);

            return new PidCalibrationParameter {
                PidIdentifier = stream.ReadString(12),                
                SelectedGas = stream.ReadU32(),
                PidZero_mV = stream.ReadFloat(),
                PidTk_mV = stream.ReadFloat()
            };
        }

        /// <summary>
        /// The field order must match getPidCalibrationParameter, because only the register
        /// sequence carries the layout.
        /// </summary>
        public void setPidCalibrationParameter(PidCalibrationParameter item) {

            ModbusStreamWriter stream = new ModbusStreamWriter(_modbus.WordOrder);
            stream.Write(item.PidIdentifier, 12);
            stream.Write(item.SelectedGas);
            stream.Write(item.PidZero_mV);
            stream.Write(item.PidTk_mV);

            _modbus.Interface.WriteMultipleRegisters(MOD_ADR_CALIB_PARAM, stream.GetBuffer());
        }

        /// <summary>
        /// Reads a 90-register slot. With two registers per 32-bit value, that is the point count
        /// (2), 15 raw/reference pairs (60), four condition floats (8) and ten parameters (20).
        /// </summary>
        public PidCalibrationItem getPidCalibrationItem(ushort index)
        {
            if (index >= MAX_CALIB_ITEMS) {
                throw new IndexOutOfRangeException($"The index ({index.ToString()}) exceeds the maximum value ({MAX_CALIB_ITEMS.ToString()})");                
            }

            // As with descriptors, the slot index is added without scaling, so slot 1 is read from
            // 32001.
            ModbusStreamReader stream = new ModbusStreamReader(_modbus.Interface.ReadHoldingRegisters((ushort)(MOD_ADR_CALIB_ITEM + index), 90), _modbus.WordOrder);

            // The constructor has already created the points and parameters, so the loops below
            // assign by position; Points[15] is not filled from the device and keeps its zero
            // values.
            var item                                    = new PidCalibrationItem();
            item.PointNumber                            = stream.ReadU32();

            for (int i = 0; i < 15; i++) {
                item.Points[i].Raw                      = stream.ReadFloat();
                item.Points[i].Reference                = stream.ReadFloat();
            }

            item.CalibrationCondition.Tref              = stream.ReadFloat();
            item.CalibrationCondition.PressureReference = stream.ReadFloat();
            item.CalibrationCondition.PressureProcess   = stream.ReadFloat();
            item.CalibrationCondition.LampIntenisityRef = stream.ReadFloat();

            for (int i = 0; i < 10; i++) {
                item.Parameters[i]                      = stream.ReadFloat();
            }

            return item;
        }

        /// <summary>
        /// Sends the item in the exact read layout, and only Points[0] to Points[14] are sent. The
        /// List indexer throws ArgumentOutOfRangeException if the caller's lists hold fewer than 15
        /// points or 10 parameters.
        /// </summary>
        public void setPidCalibrationItem(PidCalibrationItem item, ushort index)
        {
            if (index >= MAX_CALIB_ITEMS) {
                throw new IndexOutOfRangeException($"The index ({index.ToString()}) exceeds the maximum value ({MAX_CALIB_ITEMS.ToString()})");                
            }

            ModbusStreamWriter stream = new ModbusStreamWriter(_modbus.WordOrder);
            stream.Write(item.PointNumber);

            for (int i = 0; i < 15; i++)
            {
                stream.Write(item.Points[i].Raw);
                stream.Write(item.Points[i].Reference);
            }

            stream.Write(item.CalibrationCondition.Tref);
            stream.Write(item.CalibrationCondition.PressureReference);
            stream.Write(item.CalibrationCondition.PressureProcess);
            stream.Write(item.CalibrationCondition.LampIntenisityRef);

            for (int i = 0; i < 10; i++) {
                stream.Write(item.Parameters[i]);
            }
            
            _modbus.Interface.WriteMultipleRegisters((ushort)(MOD_ADR_CALIB_ITEM + index), stream.GetBuffer());
        }

        /// <summary>
        /// Clears a slot by writing its index as one 32-bit value to the clear command address; the
        /// slot's own registers are not addressed.
        /// </summary>
        public void clearPidCalibrationItem(ushort index)
        {
            if (index >= MAX_CALIB_ITEMS) {
                throw new IndexOutOfRangeException($"The index ({index.ToString()}) exceeds the maximum value ({MAX_CALIB_ITEMS.ToString()})");                
            }

            ModbusStreamWriter stream = new ModbusStreamWriter(_modbus.WordOrder);
            stream.Write((uint) index);

            _modbus.Interface.WriteMultipleRegisters(MOD_ADR_CLEAR_CALIB, stream.GetBuffer());
        }

        /// <summary>
        /// Both indices are checked before anything is sent.
        /// </summary>
        public void copyPidCalibrationItem(ushort from_index, ushort to_index)
        {
            if (from_index >= MAX_CALIB_ITEMS) {
                throw new IndexOutOfRangeException($"The from_index ({from_index.ToString()}) exceeds the maximum value ({MAX_CALIB_ITEMS.ToString()})");                
            }
            if (to_index >= MAX_CALIB_ITEMS) {
                throw new IndexOutOfRangeException($"The to_index ({to_index.ToString()}) exceeds the maximum value ({MAX_CALIB_ITEMS.ToString()})");                
            }

            ModbusStreamWriter stream = new ModbusStreamWriter(_modbus.WordOrder);
            // Packs both indices into one 32-bit word, with from in the low 16 bits and to in the
            // high 16 bits: from 2 and to 5 give 0x00050002. The shift binds more tightly than |,
            // so the expression needs no extra parentheses.
            stream.Write(from_index | ((uint) to_index) << 16);

            _modbus.Interface.WriteMultipleRegisters(MOD_ADR_COPY_CALIB, stream.GetBuffer());
        }

        /// <summary>
        /// Lock and unlock follow the same pattern as clear, each with its own command address.
        /// </summary>
        public void lockPidCalibrationItem(ushort index)
        {
            if (index >= MAX_CALIB_ITEMS) {
                throw new IndexOutOfRangeException($"The from_index ({index.ToString()}) exceeds the maximum value ({MAX_CALIB_ITEMS.ToString()})");                
            }

            ModbusStreamWriter stream = new ModbusStreamWriter(_modbus.WordOrder);
            stream.Write((uint) index);

            _modbus.Interface.WriteMultipleRegisters(MOD_ADR_LOCK_CALIB, stream.GetBuffer());
        }

        public void unlockPidCalibrationItem(ushort index)
        {
            if (index >= MAX_CALIB_ITEMS) {
                throw new IndexOutOfRangeException($"The from_index ({index.ToString()}) exceeds the maximum value ({MAX_CALIB_ITEMS.ToString()})");                
            }

            ModbusStreamWriter stream = new ModbusStreamWriter(_modbus.WordOrder);
            stream.Write((uint) index);

            _modbus.Interface.WriteMultipleRegisters(MOD_ADR_UNLOCK_CALIB, stream.GetBuffer());
        }

        /// <summary>
        /// Reads the offset and then the response factor as two floats from four registers.
        /// </summary>
        public PidCalibrationAdjustment getCalibrationAdjustment() {
            ModbusStreamReader stream = new ModbusStreamReader(_modbus.Interface.ReadHoldingRegisters(MOD_ADR_CALIB_ADJUST, 4), _modbus.WordOrder);

            return new PidCalibrationAdjustment {
                Offset = stream.ReadFloat(),
                ResponseFactor = stream.ReadFloat()
            };
        }

        /// <summary>
        /// Writes the offset and then the response factor; a new PidCalibrationAdjustment sends 0
        /// and 1.0 unless its fields are changed.
        /// </summary>
        public void setCalibrationAdjustment(PidCalibrationAdjustment adjustment)
        {
            ModbusStreamWriter stream = new ModbusStreamWriter(_modbus.WordOrder);
            stream.Write(adjustment.Offset);
            stream.Write(adjustment.ResponseFactor);

            _modbus.Interface.WriteMultipleRegisters(MOD_ADR_CALIB_ADJUST, stream.GetBuffer());
        }

        /// <summary>
        /// Reads just the filtered voltage at 20036 without fetching the whole diagnostic block.
        /// </summary>
        public float getPidVoltageFiltered() {
            return _modbus.getFloat(MOD_ADR_PID_VOLTAGE_FILTERED);
        }

        public float getPidVoltage()
        {
            return _modbus.getFloat(MOD_ADR_PID_VOLTAGE);
        }

        /// <summary>
        /// Disposal goes only to the wrapped CsModbus; _serialPort is not touched here.
        /// </summary>
        public void Dispose()
        {
            _modbus.Dispose();
        }

        /// <summary>
        /// Writes the host's local clock (DateTime.Now, not UTC) to 3002, using the same DateTime
        /// encoding as the descriptor dates.
        /// </summary>
        public void synchronizeLocalTime()
        {
            ModbusStreamWriter stream = new ModbusStreamWriter(_modbus.WordOrder);
            stream.Write(DateTime.Now);

            _modbus.Interface.WriteMultipleRegisters(MOD_ADR_LOCAL_TIME, stream.GetBuffer());
        }

        /// <summary>
        /// Reads 54 registers starting at 20000 and decodes the values in strict order. Each read
        /// advances the stream, so inserting or moving a read here shifts every later value.
        /// </summary>
        public PidDiagnosticData GetPidDiagnosticData()
        {
            ModbusStreamReader stream = new ModbusStreamReader(_modbus.Interface.ReadHoldingRegisters(MOD_ADR_PID_DIAGNOSTIC_DATA, 54), _modbus.WordOrder);
            
            // The initializer runs in textual order, so each assignment takes the next value from
            // the stream, and the order of this list is the register layout.
            return new PidDiagnosticData
            {
                TimeStamp = stream.ReadU32(),
                CommandReference = stream.ReadU32(),
                ValveAndPumpState = stream.ReadU32(),
                JumoPressureP0 = stream.ReadFloat(),
                PidVoltage = stream.ReadFloat(),
                PidIllumination = stream.ReadFloat(),
                PidCurrent = stream.ReadFloat(),
                JumoPressureP1 = stream.ReadFloat(),
                JumoTemperatureP1 = stream.ReadFloat(),
                VolumePollution = stream.ReadFloat(),
                VolumePollutionOffset = stream.ReadFloat(),
                OilVaporFast = stream.ReadFloat(),
                OilVapor = stream.ReadFloat(),

                FaGasTemperature = stream.ReadFloat(),
                FaGasHumidity = stream.ReadFloat(),
                FaGasDewpoint = stream.ReadFloat(),

                StepNumber = stream.ReadU32(),
                MaximalStep = stream.ReadU32(),

                PidVoltageFiltered = stream.ReadFloat(),

                UTC = stream.ReadU32(),

                OilVaporInternal = stream.ReadFloat(),
                OilVaporNFH = stream.ReadFloat(),
                OilVaporFastClipped = stream.ReadFloat(),
                OilVaporInternalClipped = stream.ReadFloat(),
                OilVaporClipped = stream.ReadFloat(),

                PidVoltageRaw = stream.ReadFloat()
            };
        }
    }
}
