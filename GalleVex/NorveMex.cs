/*
 * Reads and writes a device's settings and measurements over Modbus holding registers through one
 * held CsModbus connection, which the Modbus property can replace at any time. Multi-field
 * settings are handled in matched pairs: the setter encodes fields in a fixed order with a
 * ModbusStreamWriter and sends them with WriteMultipleRegisters, and the getter reads a fixed
 * register count from the same address and decodes the fields in that same order with a
 * ModbusStreamReader. Both use the connection's WordOrder. Single readings go through the CsModbus
 * getFloat and getU32 helpers. The small data classes carry the decoded values, so their field
 * order and widths must stay in step with the register layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalleVex
{
    /// <summary>
    /// Temperature and offset pair: setAutcalOffset writes Temperature then Offset as one block,
    /// and getActAutoCalOffset fills it from two separate addresses.
    /// </summary>
    public class AutoCalibration
    {
        public float Temperature;
        public float Offset;
    }

    public class AutoCalibrationTemperature
    {
        public bool Enable;
        public float TempLow = 20;
        public float FactorLow = 0.2f;
        public float TempHigh = 50;
        public float FactorHigh = 1.0f;
    }

    /// <summary>
    /// Encoded as a UInt16 flag, the UInt16 Prescaler and one float, which makes the four registers
    /// getAutoCalStability reads; these defaults only matter for instances that have not been read
    /// back.
    /// </summary>
    public class AutoCalibrationStability
    {
        public bool Enable;
        public UInt16 Prescaler = 36;
        public float TemperatureDeviation = 2.0f;
    }

    /// <summary>
    /// setBoundary packs AutoCalEnable into the low byte and BoundaryEnable into the high byte of
    /// one word, then writes a word for the reload flag and seven floats of two registers each: 1 +
    /// 1 + 14 = 16 registers, the count getBoundary reads.
    /// </summary>
    public class Boundary
    {
        public bool BoundaryEnable;
        public bool AutoCalEnable;
        public bool AutoCalReloadEnable;
        public float UpperBoundary;
        public float LowerBoundary;
        public float AutoCalOffset;
        public float AutoCalResetVal;
        public float BoundaryRandomOffset;
        public float AutoCalBndLow;
        public float BoundaryRandomDeviation;
    }

    /// <summary>
    /// A single UInt32, so it takes two registers at MOD_ADR_BOUNDARY_EXT; the 3600 default is
    /// replaced whenever getBoundaryExtended fills an instance.
    /// </summary>
    public class BoundaryExtended
    {
        public UInt32 AutoCalDelay = 3600;
    }

    public class NorveMex
    {
        /// <summary>
        /// Register addresses. Floats and 32-bit values span two 16-bit registers, so neighbouring
        /// fields step by 2. Some names share an address: ACTUAL_DATA and TEMP_C are both 1000, FP
        /// and DP are both 1006, and RAW_ACTUAL_DATA and CNTR are both 61000. The hex entries are
        /// 2012, 2018, 2020, 2036, 2450, 61036, 62022 and 62500.
        /// </summary>
        public const UInt16 MOD_ADR_RTCOUNT = 14;
        public const UInt16 MOD_ADR_ACTUAL_DATA = 1000;
        public const UInt16 MOD_ADR_TEMP_C = 1000;
        public const UInt16 MOD_ADR_TEMP_F = 1002;
        public const UInt16 MOD_ADR_RELHUM = 1004;
        public const UInt16 MOD_ADR_FP = 1006;
        public const UInt16 MOD_ADR_DP = 1006;
        public const UInt16 MOD_ADR_DEVSTAT = 1100;
        public const UInt16 MOD_ADR_SYS_PRES_SET = 0x7DC;
        public const UInt16 MOD_ADR_ONEPC_VAL = 0x7E2;
        public const UInt16 MOD_ADR_ONEPC_DAT = 0x7E4;
        public const UInt16 MOD_ADR_INTERNAL_PRES = 0x7F4;
        public const UInt16 MOD_ADR_ONEPC_DATE = 0x992;
        public const UInt16 MOD_ADR_RTCOUNT_PROD = 60028;
        public const UInt16 MOD_ADR_RAW_ACTUAL_DATA = 61000;
        public const UInt16 MOD_ADR_CNTR = 61000;
        public const UInt16 MOD_ADR_FREQR = 61002;
        public const UInt16 MOD_ADR_CNTS = 61004;
        public const UInt16 MOD_ADR_FREQS = 61006;
        public const UInt16 MOD_ADR_CNTM = 61008;
        public const UInt16 MOD_ADR_ACTAUTOCALOFFSET = 61022;
        public const UInt16 MOD_ADR_CAPRAT = 61024;
        public const UInt16 MOD_ADR_TEMP_RAW = 61026;
        public const UInt16 MOD_ADR_ACTAUTOCALTEMERATURE = 61030;
        public const UInt16 MOD_ADR_PRESSURE_RAW = 0xEE6C;
        public const UInt16 MOD_ADR_CALVAL = 62000;
        public const UInt16 MOD_ADR_CALTEMPVAL = 62004;
        public const UInt16 MOD_ADR_BOUNDARY = 62006;
        public const UInt16 MOD_ADR_STDOFFSET = 62008;
        public const UInt16 MOD_ADR_AMBTEMPOFFSET = 62010;
        public const UInt16 MOD_ADR_LINEAR_COEF = 62012;
        public const UInt16 MOD_ADR_ONEPOINTCALIB = 62014;
        public const UInt16 MOD_ADR_BOUNDARY_EXT = 62016;
        public const UInt16 MOD_ADR_AUTOCALOFFSET = 62018;
        public const UInt16 MOD_ADR_AUTOTEMPCOMP = 62020;
        public const UInt16 MOD_ADR_AUTOTEMPCOMPSTABILITY = 0xF246;
        public const UInt16 MOD_ADR_INPUTFILTERGRADE = 0xF424;

        /// <summary>
        /// Connection used by every call: Interface carries the raw register traffic and WordOrder
        /// decides how two-register values are split.
        /// </summary>
        private ModbusLib.CsModbus _Modbus;

        public NorveMex(ModbusLib.CsModbus modbus)
        {
            _Modbus = modbus;
        }

        /// <summary>
        /// Replacing the connection affects every later call, because no method caches anything
        /// from the old one.
        /// </summary>
        public ModbusLib.CsModbus Modbus
        {
            get
            {
                return _Modbus;
            }
            set
            {
                _Modbus = value;
            }
        }

        /// <summary>
        /// The device receives points ordered by FrostP ascending. The sort builds a new list, so
        /// the caller's list keeps its order. Each point is followed by its fields in the order
        /// getCalVal decodes them.
        /// </summary>
        public void setCalVal(List<HumCalibration.CalibrationPoint> calPointList)
        {
            var mBufStream = new ModbusLib.ModbusStreamWriter(_Modbus.WordOrder);
            calPointList = calPointList.OrderBy(x => x.FrostP).ToList();
            // A leading UInt16 count tells getCalVal how many points to decode from its fixed-size
            // read.
            mBufStream.Write((UInt16)calPointList.Count);
            foreach (var data in calPointList)
            {
                mBufStream.Write(data.Temp);
                mBufStream.Write(data.CntR);
                mBufStream.Write(data.CntS);
                mBufStream.Write(data.CntM);
                mBufStream.Write(data.FrostP);
                mBufStream.Write((float)data.RelHum);
            }
            // The read timeout is raised to 3000 for this larger transfer and always restored in
            // finally, even when the write throws, so later calls keep the caller's timeout.
            int rto = _Modbus.Interface.GetReadTimeout();
            _Modbus.Interface.SetReadTimeout(3000);
            try
            {
                _Modbus.Interface.WriteMultipleRegisters(MOD_ADR_CALVAL, mBufStream.GetBuffer());
            }
            catch(Exception e)
            {
                throw e;
            }
            finally
            {
                _Modbus.Interface.SetReadTimeout(rto);
            }
        }

        /// <summary>
        /// Reads a fixed 121 registers. That is one count word plus twelve registers per point
        /// (three floats and three 32-bit counters, two registers each), which gives room for ten
        /// points. Only as many points as the count word gives are decoded.
        /// </summary>
        public List<HumCalibration.CalibrationPoint> getCalVal()
        {
            var dewpoint = new List<HumCalibration.CalibrationPoint>();
            int rto = _Modbus.Interface.GetReadTimeout();
            _Modbus.Interface.SetReadTimeout(3000);
            try
            {
                var mBufStream = new ModbusLib.ModbusStreamReader(_Modbus.Interface.ReadHoldingRegisters(MOD_ADR_CALVAL, 121), _Modbus.WordOrder);
                var length = mBufStream.ReadU16();
                for (int i = 0; i < length; ++i)
                {
                    float t = mBufStream.ReadFloat();
                    UInt32 r = mBufStream.ReadU32();
                    UInt32 s = mBufStream.ReadU32();
                    UInt32 m = mBufStream.ReadU32();
                    float fp = mBufStream.ReadFloat();
                    float rh = mBufStream.ReadFloat();

                    // The constructor takes the values in a different order from the wire:
                    // temperature, frost point, then CntM, CntR and CntS, then relative humidity.
                    dewpoint.Add(new HumCalibration.CalibrationPoint(t, fp, m, r, s, rh));
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                _Modbus.Interface.SetReadTimeout(rto);
            }
            return dewpoint;
        }
        /// <summary>
        /// Encodes the enable flag as a 32-bit value and then the same six fields as a calibration
        /// point: 2 + 12 = 14 registers, the count getTempCompVal reads.
        /// </summary>
        public void setTempCompVal(HumCalibration.CalibrationPoint dat, bool enabled)
        {
            var mBufStream = new ModbusLib.ModbusStreamWriter(_Modbus.WordOrder);
            mBufStream.Write((uint)(enabled? 1:0));
            mBufStream.Write(dat.Temp);
            mBufStream.Write(dat.CntR);
            mBufStream.Write(dat.CntS);
            mBufStream.Write(dat.CntM);
            mBufStream.Write(dat.FrostP);
            mBufStream.Write((float)dat.RelHum);

            _Modbus.Interface.WriteMultipleRegisters(MOD_ADR_CALTEMPVAL, mBufStream.GetBuffer());
        }
        /// <summary>
        /// Fills the fields of the dat the caller passes by reference and returns the enable flag,
        /// which is true for any nonzero 32-bit value.
        /// </summary>
        public bool getTempCompVal(ref HumCalibration.CalibrationPoint dat)
        {
            ushort[] datai;
            datai = _Modbus.Interface.ReadHoldingRegisters(MOD_ADR_CALTEMPVAL, 14);
            var mBufStream = new ModbusLib.ModbusStreamReader(datai, _Modbus.WordOrder);

            bool enabled = mBufStream.ReadU32() != 0; ;
            dat.Temp = mBufStream.ReadFloat();
            dat.CntR = mBufStream.ReadU32();
            dat.CntS = mBufStream.ReadU32();
            dat.CntM = mBufStream.ReadU32();
            dat.FrostP = mBufStream.ReadFloat();
            dat.RelHum = mBufStream.ReadFloat();

            return enabled;
        }

        /// <summary>
        /// One float, so two registers at MOD_ADR_AMBTEMPOFFSET, read back by getAmbientTempOffset.
        /// </summary>
        public void setAmbientTempOffset(float val)
        {
            var mBufStream = new ModbusLib.ModbusStreamWriter(_Modbus.WordOrder);
            mBufStream.Write(val);
            _Modbus.Interface.WriteMultipleRegisters(MOD_ADR_AMBTEMPOFFSET, mBufStream.GetBuffer());
        }

        public float getAmbientTempOffset()
        {
            ushort[] datai;
            datai = _Modbus.Interface.ReadHoldingRegisters(MOD_ADR_AMBTEMPOFFSET, 2);
            var mBufStream = new ModbusLib.ModbusStreamReader(datai, _Modbus.WordOrder);
            return mBufStream.ReadFloat();
        }

        /// <summary>
        /// Layout: two UInt16 grades, then for each of the two second-stage entries a UInt16 grade
        /// and two floats, so 2 + 2 × (1 + 2 + 2) = 12 registers. The loop indexes entries 0 and 1,
        /// so Filter2Stage needs at least two elements.
        /// </summary>
        public void SetInputFilterGrade(FilterGrade set)
        {
            var mBufStream = new ModbusLib.ModbusStreamWriter(_Modbus.WordOrder);

            mBufStream.Write(Convert.ToUInt16(set.InputFilterGrade));
            mBufStream.Write(Convert.ToUInt16(set.Filter2StageGrade));

            for (int i = 0; i < 2; i++)
            {
                mBufStream.Write(Convert.ToUInt16(set.Filter2Stage[i].FilterGrade));
                mBufStream.Write(set.Filter2Stage[i].Boundary);
                mBufStream.Write(set.Filter2Stage[i].Hysteresis);
            }

            _Modbus.Interface.WriteMultipleRegisters(MOD_ADR_INPUTFILTERGRADE, mBufStream.GetBuffer());
        }

        /// <summary>
        /// Filter2Stage holds structs. Indexing the array element assigns into the stored struct
        /// itself, so the reads below change the entries held in dat.
        /// </summary>
        public FilterGrade GetInputFilterGrade()
        {
            var dat = new FilterGrade();
            var datai = _Modbus.Interface.ReadHoldingRegisters(NorveMex.MOD_ADR_INPUTFILTERGRADE, 12);
            var mBufStream = new ModbusLib.ModbusStreamReader(datai, _Modbus.WordOrder);

            dat.InputFilterGrade = mBufStream.ReadU16();
            dat.Filter2StageGrade = mBufStream.ReadU16();

            for (int i = 0; i < 2; i++)
            {
                dat.Filter2Stage[i].FilterGrade = mBufStream.ReadU16();
                dat.Filter2Stage[i].Boundary = mBufStream.ReadFloat();
                dat.Filter2Stage[i].Hysteresis = mBufStream.ReadFloat();
            }

            return dat;
        }

        /// <summary>
        /// Example: AutoCalEnable true and BoundaryEnable true give 0x0001 | 0x0100 = 0x0101. With
        /// only BoundaryEnable set the word is 0x0100.
        /// </summary>
        public void setBoundary(Boundary set)
        {
            var mBufStream = new ModbusLib.ModbusStreamWriter(_Modbus.WordOrder);
            UInt16 tmp;
            tmp = (UInt16)(set.AutoCalEnable ? 1 : 0);
            tmp |= (UInt16)((set.BoundaryEnable ? 1 : 0)<<8);
            mBufStream.Write(tmp);
            mBufStream.Write((UInt16)(set.AutoCalReloadEnable ? 1 : 0));
            mBufStream.Write(set.UpperBoundary);
            mBufStream.Write(set.LowerBoundary);
            mBufStream.Write(set.AutoCalOffset);
            mBufStream.Write(set.AutoCalResetVal);
            mBufStream.Write(set.BoundaryRandomOffset);
            mBufStream.Write(set.AutoCalBndLow);
            mBufStream.Write(set.BoundaryRandomDeviation);

            _Modbus.Interface.WriteMultipleRegisters(MOD_ADR_BOUNDARY, mBufStream.GetBuffer());
        }
        /// <summary>
        /// Decodes the packed flag word by byte, so any nonzero bit in a byte reads as true. The
        /// remaining fields follow setBoundary's order.
        /// </summary>
        public Boundary getBoundary()
        {
            var datai = _Modbus.Interface.ReadHoldingRegisters(MOD_ADR_BOUNDARY, 16);
            var mBufStream = new ModbusLib.ModbusStreamReader(datai, _Modbus.WordOrder);

            Boundary dat = new Boundary();

            UInt16 tmp = mBufStream.ReadU16();
            // The low byte gives AutoCalEnable and the high byte gives BoundaryEnable, mirroring
            // the shift in setBoundary.
            dat.AutoCalEnable = (tmp & 0x00FF) != 0;
            dat.BoundaryEnable = (tmp & 0xFF00) != 0;
            dat.AutoCalReloadEnable = mBufStream.ReadU16() != 0;
            dat.UpperBoundary = mBufStream.ReadFloat();
            dat.LowerBoundary = mBufStream.ReadFloat();
            dat.AutoCalOffset = mBufStream.ReadFloat();
            dat.AutoCalResetVal = mBufStream.ReadFloat();
            dat.BoundaryRandomOffset = mBufStream.ReadFloat();
            dat.AutoCalBndLow = mBufStream.ReadFloat();
            dat.BoundaryRandomDeviation = mBufStream.ReadFloat();

            return dat;
        }

        /// <summary>
        /// AutoCalDelay is written as a full UInt32, which takes two registers.
        /// </summary>
        public void setBoundaryExtended(BoundaryExtended set)
        {
            var mBufStream = new ModbusLib.ModbusStreamWriter(_Modbus.WordOrder);

            mBufStream.Write(set.AutoCalDelay);

            _Modbus.Interface.WriteMultipleRegisters(MOD_ADR_BOUNDARY_EXT, mBufStream.GetBuffer());
        }

        public BoundaryExtended getBoundaryExtended()
        {
            var dat = new BoundaryExtended();
            var datai = _Modbus.Interface.ReadHoldingRegisters(MOD_ADR_BOUNDARY_EXT, 2);
            var mBufStream = new ModbusLib.ModbusStreamReader(datai, _Modbus.WordOrder);
            
            dat.AutoCalDelay = mBufStream.ReadU32();

            return dat;
        }

        /// <summary>
        /// Offset layout: a UInt16 Cnt and four floats, so 1 + 8 = 9 registers. setStdOffset uses
        /// the same layout at MOD_ADR_STDOFFSET.
        /// </summary>
        public void setOnePointCalibration(Offset odat)
        {
            var mBufStream = new ModbusLib.ModbusStreamWriter(_Modbus.WordOrder);
            mBufStream.Write(odat.Cnt);
            mBufStream.Write(odat.Temp);
            mBufStream.Write(odat.SensorDp);
            mBufStream.Write(odat.RefDp);
            mBufStream.Write(odat.RelHumOffset);

            _Modbus.Interface.WriteMultipleRegisters(MOD_ADR_ONEPOINTCALIB, mBufStream.GetBuffer());
        }
        /// <summary>
        /// Reads the nine registers written by setOnePointCalibration and decodes them in the same
        /// field order.
        /// </summary>
        public Offset getOnePointCalibration()
        {
            var odat = new Offset();
            var datai = _Modbus.Interface.ReadHoldingRegisters(MOD_ADR_ONEPOINTCALIB, 9);
            var mBufStream = new ModbusLib.ModbusStreamReader(datai, _Modbus.WordOrder);
            odat.Cnt = mBufStream.ReadU16();
            odat.Temp = mBufStream.ReadFloat();
            odat.SensorDp = mBufStream.ReadFloat();
            odat.RefDp = mBufStream.ReadFloat();
            odat.RelHumOffset = mBufStream.ReadFloat();
            return odat;
        }

        /// <summary>
        /// Layout: a UInt16 enable word and four floats, 9 registers in all, matching the read in
        /// getAutoCalTempComp.
        /// </summary>
        public void setAutoCalTempComp(AutoCalibrationTemperatureCompensation set)
        {
            var mBufStream = new ModbusLib.ModbusStreamWriter(_Modbus.WordOrder);
            mBufStream.Write((UInt16)(set.Enable ? 1 : 0));
            mBufStream.Write(set.TempLow);
            mBufStream.Write(set.FactorLow);
            mBufStream.Write(set.TempHigh);
            mBufStream.Write(set.FactorHigh);

            _Modbus.Interface.WriteMultipleRegisters(MOD_ADR_AUTOTEMPCOMP, mBufStream.GetBuffer());
        }
        public AutoCalibrationTemperatureCompensation getAutoCalTempComp()
        {
            var dat = new AutoCalibrationTemperatureCompensation();
            var datai = _Modbus.Interface.ReadHoldingRegisters(MOD_ADR_AUTOTEMPCOMP, 9);
            var mBufStream = new ModbusLib.ModbusStreamReader(datai, _Modbus.WordOrder);

            dat.Enable = mBufStream.ReadU16() != 0;
            dat.TempLow = mBufStream.ReadFloat();
            dat.FactorLow = mBufStream.ReadFloat();
            dat.TempHigh = mBufStream.ReadFloat();
            dat.FactorHigh = mBufStream.ReadFloat();

            return dat;
        }

        public void setAutoCalStability(AutoCalibrationStability set)
        {
            var mBufStream = new ModbusLib.ModbusStreamWriter(_Modbus.WordOrder);
            mBufStream.Write((UInt16)(set.Enable ? 1 : 0));
            mBufStream.Write(set.Prescaler);
            mBufStream.Write(set.TemperatureDeviation);

            _Modbus.Interface.WriteMultipleRegisters(MOD_ADR_AUTOTEMPCOMPSTABILITY, mBufStream.GetBuffer());
        }
        public AutoCalibrationStability getAutoCalStability()
        {
            var dat = new AutoCalibrationStability();
            var datai = _Modbus.Interface.ReadHoldingRegisters(MOD_ADR_AUTOTEMPCOMPSTABILITY, 4);
            var mBufStream = new ModbusLib.ModbusStreamReader(datai, _Modbus.WordOrder);

            dat.Enable = mBufStream.ReadU16() != 0;
            dat.Prescaler = mBufStream.ReadU16();
            dat.TemperatureDeviation = mBufStream.ReadFloat();

            return dat;
        }

        /// <summary>
        /// The date travels as a 32-bit Unix time through the CsModbus conversion helpers, and the
        /// getter converts it back the same way.
        /// </summary>
        public void setOnePointCalibDate(DateTime date) { _Modbus.setU32(MOD_ADR_ONEPC_DATE, (UInt32)ModbusLib.CsModbus.ToUnixtime(date)); }
        public DateTime getOnePointCalibDate() { return ModbusLib.CsModbus.ToCSharpTime(_Modbus.getU32(MOD_ADR_ONEPC_DATE)); }

        /// <summary>
        /// Writes a single float to MOD_ADR_ONEPC_VAL. getOnePointCalib reads a different address,
        /// MOD_ADR_ONEPC_DAT.
        /// </summary>
        public void setOnePointCalib(float val) { _Modbus.setFloat(NorveMex.MOD_ADR_ONEPC_VAL, val); }
        /// <summary>
        /// Reads four registers: a float offset and then a 32-bit count. The count is cast to int,
        /// so values above int.MaxValue become negative in an unchecked context.
        /// </summary>
        public OnePointCalibration getOnePointCalib()
        {
            var odat = new OnePointCalibration();
            var datai = _Modbus.Interface.ReadHoldingRegisters(NorveMex.MOD_ADR_ONEPC_DAT, 4);
            var mBufStream = new ModbusLib.ModbusStreamReader(datai, _Modbus.WordOrder);
            odat.relHumOffset = mBufStream.ReadFloat();
            odat.cnt = (int)mBufStream.ReadU32();
            return odat;
        }
        /// <summary>
        /// The reset writes NaN to the same register that setOnePointCalib writes.
        /// </summary>
        public void resetOnePointCalib() { _Modbus.setFloat(NorveMex.MOD_ADR_ONEPC_VAL, Single.NaN); }

        /// <summary>
        /// Same nine-register Offset layout as setOnePointCalibration, but at MOD_ADR_STDOFFSET.
        /// </summary>
        public void setStdOffset(Offset odat)
        {
            var mBufStream = new ModbusLib.ModbusStreamWriter(_Modbus.WordOrder);
            mBufStream.Write(odat.Cnt);
            mBufStream.Write(odat.Temp);
            mBufStream.Write(odat.SensorDp);
            mBufStream.Write(odat.RefDp);
            mBufStream.Write(odat.RelHumOffset);

            _Modbus.Interface.WriteMultipleRegisters(MOD_ADR_STDOFFSET, mBufStream.GetBuffer());
        }
        public Offset getStdOffset()
        {
            Offset odat = new Offset();
            var datai = _Modbus.Interface.ReadHoldingRegisters(MOD_ADR_STDOFFSET, 9);
            var mBufStream = new ModbusLib.ModbusStreamReader(datai, _Modbus.WordOrder);
            odat.Cnt = mBufStream.ReadU16();
            odat.Temp = mBufStream.ReadFloat();
            odat.SensorDp = mBufStream.ReadFloat();
            odat.RefDp = mBufStream.ReadFloat();
            odat.RelHumOffset = mBufStream.ReadFloat();
            return odat;
        }

        /// <summary>
        /// Offset and temperature come from two separate register reads at 61022 and 61030, one
        /// request each.
        /// </summary>
        public AutoCalibration getActAutoCalOffset()
        {
            var dat = new AutoCalibration();
            dat.Offset = _Modbus.getFloat(MOD_ADR_ACTAUTOCALOFFSET);
            dat.Temperature = _Modbus.getFloat(MOD_ADR_ACTAUTOCALTEMERATURE);

            return dat;
        }
        /// <summary>
        /// Writes Temperature first and Offset second as one four-register block at
        /// MOD_ADR_AUTOCALOFFSET.
        /// </summary>
        public void setAutcalOffset(AutoCalibration dat)
        {
            var mBufStream = new ModbusLib.ModbusStreamWriter(_Modbus.WordOrder);
            mBufStream.Write(dat.Temperature);
            mBufStream.Write(dat.Offset);
            _Modbus.Interface.WriteMultipleRegisters(MOD_ADR_AUTOCALOFFSET, mBufStream.GetBuffer());
        }

        /// <summary>
        /// The flag is sent as a 32-bit 1 or 0, followed by two floats: 6 registers, the count
        /// getSysPresSet reads.
        /// </summary>
        public void setSysPresSet(SystemPressure dat)
        {
            var mBufStream = new ModbusLib.ModbusStreamWriter(_Modbus.WordOrder);
            mBufStream.Write(dat.SysPresExtEnable?(UInt32)1:0);
            mBufStream.Write(dat.SysPres);
            mBufStream.Write(dat.RefPres);
            _Modbus.Interface.WriteMultipleRegisters(MOD_ADR_SYS_PRES_SET, mBufStream.GetBuffer());
        }
        public SystemPressure getSysPresSet()
        {
            var dat = new SystemPressure();
            var buf = _Modbus.Interface.ReadHoldingRegisters(MOD_ADR_SYS_PRES_SET, 6);
            var mBufStream = new ModbusLib.ModbusStreamReader(buf, _Modbus.WordOrder);
            dat.SysPresExtEnable = mBufStream.ReadU32() != 0;
            dat.SysPres = mBufStream.ReadFloat();
            dat.RefPres = mBufStream.ReadFloat();
            return dat;
        }

        /// <summary>
        /// A stored type of 0 maps to Relative and any other value maps to Absolute. The following
        /// float is the offset, 4 registers in all.
        /// </summary>
        public InternalPressure getInternalPressureSettings()
        {
            InternalPressure dat = new InternalPressure();

            var buf = _Modbus.Interface.ReadHoldingRegisters(MOD_ADR_INTERNAL_PRES, 4);
            var mBufStream = new ModbusLib.ModbusStreamReader(buf, _Modbus.WordOrder);
            dat.Type = mBufStream.ReadU32()==0? ePressureType.Relative : ePressureType.Absolute;
            dat.Offset = mBufStream.ReadFloat();
            return dat;
        }

        /// <summary>
        /// The enum is cast to UInt32, so Relative is sent as 0 and Absolute as 1, which
        /// getInternalPressureSettings maps back.
        /// </summary>
        public void setInternalPressureSettings(InternalPressure dat)
        {
            var mBufStream = new ModbusLib.ModbusStreamWriter(_Modbus.WordOrder);
            mBufStream.Write((UInt32)dat.Type);
            mBufStream.Write(dat.Offset);
            _Modbus.Interface.WriteMultipleRegisters(MOD_ADR_INTERNAL_PRES, mBufStream.GetBuffer());
        }

        public float getTemp()
        {
            return _Modbus.getFloat(MOD_ADR_TEMP_C);
        }

        public float getCapRatio()
        {
            return _Modbus.getFloat(MOD_ADR_CAPRAT);
        }

        public float getRelHum()
        {
            return _Modbus.getFloat(MOD_ADR_RELHUM);
        }

        /// <summary>
        /// MOD_ADR_FP and MOD_ADR_DP are both 1006, so getDewP and getFrostP read the same
        /// register.
        /// </summary>
        public float getDewP()
        {
            return _Modbus.getFloat(MOD_ADR_FP);
        }

        public float getFrostP()
        {
            return _Modbus.getFloat(MOD_ADR_DP);
        }

        /// <summary>
        /// Treats the counter as seconds and splits it with integer division. Example: 90061 gives
        /// 90061/86400 = 1 day, (90061/3600) % 24 = 1 hour, (90061/60) % 60 = 1 minute and 90061 %
        /// 60 = 1 second, so the result is "1d 1h 1m 1s".
        /// </summary>
        public string getRTCount()
        {
            var rts = _Modbus.getU32(MOD_ADR_RTCOUNT);
            return ((int)(rts / (60 * 60 * 24))).ToString() + "d " + ((int)((rts / (60 * 60)) % 24)).ToString() + "h " + ((int)((rts / 60) % 60)).ToString() + "m " + ((int)(rts % 60)).ToString() + "s";
        }

        public UInt32 getRTCountRaw()
        {
            return _Modbus.getU32(MOD_ADR_RTCOUNT);
        }

        /// <summary>
        /// Writes 0 through writeSecureRegister to MOD_ADR_RTCOUNT_PROD, a different address from
        /// the MOD_ADR_RTCOUNT that getRTCount reads.
        /// </summary>
        public void ResetRTCount()
        {
            _Modbus.writeSecureRegister(MOD_ADR_RTCOUNT_PROD, 0);
        }

        public UInt32 getDeviceState()
        {
            return _Modbus.getU32(MOD_ADR_DEVSTAT);
        }

        public float getTempRaw()
        {
            return _Modbus.getFloat(MOD_ADR_TEMP_RAW);
        }

        public UInt32 getCntS()
        {
            return _Modbus.getU32(MOD_ADR_CNTS);
        }

        public UInt32 getCntR()
        {
            return _Modbus.getU32(MOD_ADR_CNTR);
        }

        /// <summary>
        /// One six-register read covers CntR at 61000, the value at 61002 and CntS at 61004, so
        /// both counters come from the same request.
        /// </summary>
        public CntRs getCntRS()
        {
            var buf = _Modbus.Interface.ReadHoldingRegisters(MOD_ADR_CNTR, 6);
            var mBufStream = new ModbusLib.ModbusStreamReader(buf, _Modbus.WordOrder);
            CntRs rs = new CntRs();
            rs.CntR = mBufStream.ReadU32();
            // Skips the 32-bit value at MOD_ADR_FREQR so the reader lands on CntS.
            mBufStream.ReadU32();
            rs.CntS = mBufStream.ReadU32();
            return rs;
        }

        public UInt32 getCntM()
        {
            return _Modbus.getU32(MOD_ADR_CNTM);
        }
    }

    /// <summary>
    /// Filter2Stage starts with two default structs, the count that SetInputFilterGrade and
    /// GetInputFilterGrade index.
    /// </summary>
    public class FilterGrade
    {
        public UInt16 InputFilterGrade;
        public UInt16 Filter2StageGrade;
        public SecondStageFilter[] Filter2Stage = new SecondStageFilter[2];
    }

    public class Offset
    {
        public UInt16 Cnt;
        public float Temp;
        public float SensorDp;
        public float RefDp;
        public float RelHumOffset;
    }

    public class OnePointCalibration
    {
        public float relHumOffset { set; get; }
        public int cnt { set; get; }
    }

    /// <summary>
    /// New instances default to no external pressure, with both pressures at 1013.25. getSysPresSet
    /// overwrites all three values.
    /// </summary>
    public class SystemPressure
    {
        public SystemPressure()
        {
            SysPresExtEnable = false;
            SysPres = 1013.25f;
            RefPres = 1013.25f;
        }

        public bool SysPresExtEnable { set; get; }
        public float SysPres { set; get; }
        public float RefPres { set; get; }
    }
    
    /// <summary>
    /// The numeric values are what setInternalPressureSettings sends as a UInt32.
    /// </summary>
    public enum ePressureType : int
    {
        Relative = 0,
        Absolute = 1,
    }

    public class InternalPressure
    {
        public ePressureType Type { set; get; }
        public float Offset { set; get;}
    }

    /// <summary>
    /// Filled by getCntRS from one block read, so CntR and CntS come from the same response.
    /// </summary>
    public struct CntRs
    {
        public UInt32 CntR, CntS;
    }

    /// <summary>
    /// Each entry takes five registers on the wire: a UInt16 grade and two floats.
    /// </summary>
    public struct SecondStageFilter
    {
        public UInt16 FilterGrade;
        public float Boundary;
        public float Hysteresis;
    }
}
