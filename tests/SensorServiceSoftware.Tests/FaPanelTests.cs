using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using GalleVex;
using ModbusLib;
using Sensor_Service_Software.DeviceSpecific.ViewModel;
using Sensor_Service_Software.FA5xx.Model;
using Sensor_Service_Software.FA5xx.ViewModel;
using Sensor_Service_Software.UserControls.ViewModel;
using SensorData;
using SensorStandIn;
using Xunit;

namespace SensorServiceSoftware.Tests
{
    /// <summary>
    /// The FA5xx service and settings panels, driven through their view models' commands against the
    /// sensor stand-in (shipped FA510 map, CDAB). Blocks the sensor keeps apart overlap in the
    /// stand-in's flat memory (62006.., 62020..), so only registers no later write touches are checked.
    /// </summary>
    public class FaPanelTests : ConnectedStandIn
    {
        /// <summary>
        /// Created per test from the connection the base constructor has already opened, since the
        /// base constructor runs before this one.
        /// </summary>
        private readonly NorveMex _sensor;

        public FaPanelTests()
        {
            // Every view model in the class gets this same wrapper, so they all talk over the
            // single connection.
            _sensor = new NorveMex(_modbus);
        }

        /// <summary>
        /// The commands take no parameter, and the assertions right after each call read the
        /// registers as soon as Execute returns.
        /// </summary>
        private static void Run(MvvmFoundation.Wpf.RelayCommand command) => command.Execute(null);

        [Fact]
        public void FilterGradeIsReadInFactoryModeAndWritten()
        {
            // The input filter grade sits at offset 0 of the block; the second stage's grade is at
            // +7 and its boundary float at +8.
            _device.Registers[NorveMex.MOD_ADR_INPUTFILTERGRADE] = 3;
            _device.Registers[NorveMex.MOD_ADR_INPUTFILTERGRADE + 7] = 5;
            _device.WriteFloat(NorveMex.MOD_ADR_INPUTFILTERGRADE + 8, -45f);

            var vm = new FaFilterGradeVM(_sensor);

            // Building the view model puts the sensor in factory mode before reading, which leaves
            // this value in the factory register.
            Assert.Equal(21050123u, _device.ReadU32(CsModbus.MOD_ADR_FACTORY));
            // Index 1 is the second stage; values arrive as strings, so -45f is shown as "-45".
            Assert.Equal(("3", "5", "-45"), (vm.InputFilterGrade, vm.Filter2StageArr[1].FilterGrade, vm.Filter2StageArr[1].Boundary));
            vm.InputFilterGrade = "6";
            // Stage 0's hysteresis is the float at offset +5, as the assertion below reads it.
            vm.Filter2StageArr[0].Hysteresis = "2";
            Run(vm.SetFilterGradeCommand);
            Assert.Equal(6, _device.Registers[NorveMex.MOD_ADR_INPUTFILTERGRADE]);
            Assert.Equal(2f, _device.ReadFloat(NorveMex.MOD_ADR_INPUTFILTERGRADE + 5));
            // The untouched stage 1 boundary is written back unchanged, because the whole block is
            // sent from the view model's state.
            Assert.Equal(-45f, _device.ReadFloat(NorveMex.MOD_ADR_INPUTFILTERGRADE + 8));
        }

        [Fact]
        public void AmbientTemperatureOffsetIsReadAndWritten()
        {
            // Offset written as a float before construction, so the constructor's read shows -0.5.
            _device.WriteFloat(NorveMex.MOD_ADR_AMBTEMPOFFSET, -0.5f);
            var vm = new FaAmbientTemperatureVM(_sensor);
            Assert.Equal(-0.5f, vm.AmbientTemperatureOffset);

            vm.AmbientTemperatureOffset = 1.25f;
            Run(vm.SetAmbientTemperatureOffsetCommand);
            Assert.Equal(1.25f, _device.ReadFloat(NorveMex.MOD_ADR_AMBTEMPOFFSET));
            // The register is changed behind the view model's back, and only the Get command
            // brings 0.75 into it.
            _device.WriteFloat(NorveMex.MOD_ADR_AMBTEMPOFFSET, 0.75f);
            Run(vm.GetAmbientTemperatureOffsetCommand);
            Assert.Equal(0.75f, vm.AmbientTemperatureOffset);
        }

        [Fact]
        public void AnalogOutputCalibrationStepsOfTheNewFirmwareGoToTheSelectedChannel()
        {
            // An untouched low calibration value (all zeros) marks the new calibration; the nominal
            // currents come from the channel's calibration record.
            _device.WriteFloat(CsModbus.MOD_ADR_AnalogSetCalVal, 4f);
            // Channel 1's record: nominal low at +0, measured low at +2, nominal high at +4,
            // measured high at +6.
            _device.WriteFloat(CsModbus.MOD_ADR_AnalogSetCalVal + 4, 20f);
            // Each channel's record lies 100 registers further on, so this is channel 2's measured
            // low current.
            _device.WriteFloat(CsModbus.MOD_ADR_AnalogSetCalVal + 100 + 2, 4.2f);
            // A nonzero value here lets the test see the quit register cleared to 0 once the
            // values are stored.
            _device.WriteU32(CsModbus.MOD_ADR_AnalogQuit, 7);
            var vm = new FaAnalogOutputCalibrationVM(_sensor);
            Assert.Equal(eAnalogCalibrationVersion.New, vm.AnalogCalibrationVersion);

            // The low step writes the channel's nominal low (4) to the calibration register, and
            // the high step then overwrites it with the nominal high (20).
            Run(vm.SetAnalogOuputCurrentLowCommand);
            Assert.Equal(4f, _device.ReadFloat(CsModbus.MOD_ADR_AnalogCalibration));
            Run(vm.SetAnalogOutputCurrentHighCommand);
            Assert.Equal(20f, _device.ReadFloat(CsModbus.MOD_ADR_AnalogCalibration));
            Run(vm.SetAnalogOutputTestCurrentCommand);
            // The test step writes 5 to channel 1's test register.
            Assert.Equal(5f, _device.ReadFloat(CsModbus.MOD_ADR_AnalogTest));
            vm.Channel.CurrentLowIs = 4.1f;
            vm.Channel.CurrentHighIs = 19.9f;
            Run(vm.SetAnalogOutputCalibrationValuesCommand);
            // The nominal values 4 and 20 come back unchanged beside the measured 4.1 and 19.9
            // entered above.
            Assert.Equal(new[] { 4f, 4.1f, 20f, 19.9f }, new[] { 0, 2, 4, 6 }.Select(i => _device.ReadFloat((ushort)(CsModbus.MOD_ADR_AnalogSetCalVal + i))));
            // Storing the values also clears the quit register that was seeded with 7.
            Assert.Equal(0u, _device.ReadU32(CsModbus.MOD_ADR_AnalogQuit));

            vm.SelectedChannel = eAnalogChannel.Ch2;
            // Switching channel reloads the record from channel 2's block, so the seeded 4.2
            // appears.
            Assert.Equal(4.2f, vm.Channel.CurrentLowIs);
            Run(vm.SetAnalogOutputTestCurrentCommand);
            // Channel 2's test register is likewise 100 above channel 1's.
            Assert.Equal(5f, _device.ReadFloat(CsModbus.MOD_ADR_AnalogTest + 100));
        }

        [Fact]
        public void AnalogOutputCalibrationStepsOfTheOldFirmwareSwitchTheStateAndStoreTheMeasuredValues()
        {
            // A nonzero low calibration value selects the old calibration, and it is also shown as
            // the measured low current.
            _device.WriteFloat(CsModbus.MOD_ADR_AnalogCalLowVal, 3.9f);
            var vm = new FaAnalogOutputCalibrationVM(_sensor);
            Assert.Equal((eAnalogCalibrationVersion.Old, 3.9f), (vm.AnalogCalibrationVersion, vm.Channel.CurrentLowIs));

            Run(vm.SetAnalogOuputCurrentLowCommand);
            // In the old scheme a step switches the state register instead of writing a nominal
            // current.
            Assert.Equal((ushort)AnalogCalState.ANACALLOW, _device.Registers[CsModbus.MOD_ADR_AnalogState]);
            vm.Channel.CurrentLowIs = 4.05f;
            vm.Channel.CurrentHighIs = 20.1f;
            Run(vm.SetAnalogOutputCalibrationValuesCommand);
            Assert.Equal((4.05f, 20.1f), (_device.ReadFloat(CsModbus.MOD_ADR_AnalogCalLowVal), _device.ReadFloat(CsModbus.MOD_ADR_AnalogCalHighVal)));
            // Storing the measured values returns the state register to reset.
            Assert.Equal((ushort)AnalogCalState.ANRESET, _device.Registers[CsModbus.MOD_ADR_AnalogState]);
        }

        [Fact]
        public void BoundaryAndAutoCalibrationAreReadWrittenAndReset()
        {
            // The high byte turns out to hold the boundary enable and the low byte the
            // auto-calibration enable: 0x0100 reads as (true, false), and enabling auto
            // calibration writes back 0x0101.
            _device.Registers[NorveMex.MOD_ADR_BOUNDARY] = 0x0100;
            // The upper boundary float sits at +2; the lower one is at +4, as the assertion after
            // the write shows.
            _device.WriteFloat(NorveMex.MOD_ADR_BOUNDARY + 2, 5f);
            _device.WriteFloat(NorveMex.MOD_ADR_ACTAUTOCALOFFSET, 0.4f);
            _device.WriteFloat(NorveMex.MOD_ADR_ACTAUTOCALTEMERATURE, 23f);
            var vm = new FaAutoCalibrationBoundaryVM(_sensor);
            Assert.Equal((true, false, 5f, 0.4f, 23f), (vm.BoundaryEnable, vm.AutoCalEnable, vm.UpperBoundary, vm.AutoCalOffsetAct, vm.AutoCalOffsetTempAct));

            vm.AutoCalEnable = true;
            vm.LowerBoundary = -60f;
            // Delay, temperature compensation and stability go to three separate blocks, all
            // written by the single Set command.
            vm.AutoCalDelay = 7200;
            vm.AutoCalTempCompDat.FactorHigh = 0.9f;
            vm.AutoCalStabilityDat.Prescaler = 50;
            Run(vm.SetBoundaryCommand);
            Assert.Equal(0x0101, _device.Registers[NorveMex.MOD_ADR_BOUNDARY]);
            Assert.Equal(-60f, _device.ReadFloat(NorveMex.MOD_ADR_BOUNDARY + 4));
            Assert.Equal(7200u, _device.ReadU32(NorveMex.MOD_ADR_BOUNDARY_EXT));
            Assert.Equal(0.9f, _device.ReadFloat(NorveMex.MOD_ADR_AUTOTEMPCOMP + 7));
            // The stability prescaler is a single register at +1 of its block.
            Assert.Equal(50, _device.Registers[NorveMex.MOD_ADR_AUTOTEMPCOMPSTABILITY + 1]);

            vm.AutoCalOffsetTempAct = 30f;
            // This command writes the actual auto-calibration temperature to the first float of
            // the offset block.
            Run(vm.SetBoundaryAutoCalibrationCommand);
            Assert.Equal(30f, _device.ReadFloat(NorveMex.MOD_ADR_AUTOCALOFFSET));
            Run(vm.ResetBoundaryAutoCalibrationCommand);
            // After reset, the first two floats of that block hold 20 and 0, whichever values were
            // there before.
            Assert.Equal((20f, 0f), (_device.ReadFloat(NorveMex.MOD_ADR_AUTOCALOFFSET), _device.ReadFloat(NorveMex.MOD_ADR_AUTOCALOFFSET + 2)));
        }

        [Fact]
        public void StandardOffsetMapsSensorDewPointBothWaysAndResetsToZero()
        {
            // Count at +0, sensor dew point at +3, reference dew point at +5, relative humidity
            // offset at +7.
            _device.Registers[NorveMex.MOD_ADR_STDOFFSET] = 2;
            _device.WriteFloat(NorveMex.MOD_ADR_STDOFFSET + 3, -41f);
            _device.WriteFloat(NorveMex.MOD_ADR_STDOFFSET + 5, -40f);
            var vm = new FaStandardOffsetVM(_sensor);
            Assert.Equal(((ushort)2, -41f, -40f), (vm.StdOffset.Cnt, vm.StdOffset.SensDp, vm.StdOffset.RefDp));

            vm.StdOffset.SensDp = -39f;
            vm.StdOffset.RelHumOffset = 0.5f;
            Run(vm.SetStandardOffsetCommand);
            // The untouched reference dew point of -40 is written back along with the changed
            // values.
            Assert.Equal((-39f, -40f, 0.5f), (_device.ReadFloat(NorveMex.MOD_ADR_STDOFFSET + 3), _device.ReadFloat(NorveMex.MOD_ADR_STDOFFSET + 5), _device.ReadFloat(NorveMex.MOD_ADR_STDOFFSET + 7)));
            Run(vm.ResetStandardOffsetCommand);
            // Reset clears the view model's count, dew point and humidity offset.
            Assert.Equal(((ushort)0, 0f, 0f), (vm.StdOffset.Cnt, vm.StdOffset.SensDp, vm.StdOffset.RelHumOffset));
        }

        [Fact]
        public void OnePointCalibrationIsWrittenWithTodaysDateAndResetKeepsTheDate()
        {
            // No registers are seeded; every value the command sends is set on the view model.
            var vm = new FaOnePointCalibrationVM(_sensor);
            vm.OnePointCalib.Cnt = 1;
            vm.OnePointCalib.SensDp = -20f;
            vm.OnePointCalib.RefDp = -21f;
            Run(vm.SetOnePointCalibrationCommand);
            Assert.Equal(((ushort)1, -20f, -21f), (_device.Registers[NorveMex.MOD_ADR_ONEPOINTCALIB], _device.ReadFloat(NorveMex.MOD_ADR_ONEPOINTCALIB + 3), _device.ReadFloat(NorveMex.MOD_ADR_ONEPOINTCALIB + 5)));
            // The date comes from the clock when the command runs; the window allows for a slow
            // run.
            Assert.InRange((DateTime.Now - vm.OnePointCalib.CalibrationDate).TotalSeconds, -2, 10);

            // A date written behind the view model's back shows that reset reads the date from the
            // sensor instead of clearing it.
            _device.WriteU32(NorveMex.MOD_ADR_ONEPC_DATE, (uint)CsModbus.ToUnixtime(new DateTime(2024, 5, 6)));
            Run(vm.ResetOnePointCalibrationCommand);
            Assert.Equal(((ushort)0, 0f, new DateTime(2024, 5, 6)), (vm.OnePointCalib.Cnt, vm.OnePointCalib.SensDp, vm.OnePointCalib.CalibrationDate));
        }

        [Fact]
        public void OnePointCalibrationSettingsSendTheValueReadTheResultAndResetWithNaN()
        {
            // The result block holds the offset float at +0 and the count as a 32-bit value at +2.
            _device.WriteFloat(NorveMex.MOD_ADR_ONEPC_DAT, 1.5f);
            _device.WriteU32(NorveMex.MOD_ADR_ONEPC_DAT + 2, 3);
            var vm = new FaOnePointCalibrationSettingsVM(_sensor);
            Assert.Equal((3, 1.5f), (vm.OnePCnt, vm.OnePOffset));

            vm.OnePVal = 55f;
            // Sending the value also stamps the view model with the current date.
            Run(vm.SetOnePCalibCommand);
            Assert.Equal(55f, _device.ReadFloat(NorveMex.MOD_ADR_ONEPC_VAL));
            Assert.InRange((DateTime.Now - vm.OnePCalDate).TotalSeconds, -2, 10);
            Run(vm.ResetOnePCalibCommand);
            // Reset writes NaN, not zero, to the value register.
            Assert.True(float.IsNaN(_device.ReadFloat(NorveMex.MOD_ADR_ONEPC_VAL)));
        }

        [Fact]
        public void GeneralSettingsReadWriteAndProposeTwoYearsAfterTheCalibrationDate()
        {
            var vm = new GeneralSettingsVM(_modbus);
            Assert.Equal(("Hall 3", new DateTime(2025, 2, 1)), (vm.Location, vm.NextCalDate));

            // The proposed date changes only in the view model; the sensor keeps the old date
            // until Set runs.
            Run(vm.NextCalDateDefaultCommand);
            Assert.Equal(new DateTime(2026, 2, 1), vm.NextCalDate);
            Assert.Equal(new DateTime(2025, 2, 1), _modbus.getNextCalDate());
            vm.Location = "Hall 9";
            Run(vm.SetGeneralSettingsCommand);
            // The location is read back as an 8-register string.
            Assert.Equal("Hall 9", _device.ReadString(CsModbus.MOD_ADR_LOCATION, 8));
            // The date is stored as Unix time in a 32-bit value.
            Assert.Equal((uint)CsModbus.ToUnixtime(new DateTime(2026, 2, 1)), _device.ReadU32(CsModbus.MOD_ADR_NEXTCAL_DATE));
        }

        [Fact]
        public void LocationTooLongInBytesIsRefusedAndLeavesTheNextCalibrationDate()
        {
            uint nextCalDate = _device.ReadU32(CsModbus.MOD_ADR_NEXTCAL_DATE);
            // Refused for its length in bytes; the unchanged next calibration date shows nothing
            // was written before the refusal.
            Assert.Throws<Exception>(() => _modbus.SetLocation("Prüfstand Süd 12"));
            Assert.Equal(nextCalDate, _device.ReadU32(CsModbus.MOD_ADR_NEXTCAL_DATE));
        }

        [Fact]
        public void SystemPressureIsReadAndWritten()
        {
            // Enable flag as a 32-bit value, then the system pressure at +2 and the reference
            // pressure at +4.
            _device.WriteU32(NorveMex.MOD_ADR_SYS_PRES_SET, 1);
            _device.WriteFloat(NorveMex.MOD_ADR_SYS_PRES_SET + 2, 980f);
            _device.WriteFloat(NorveMex.MOD_ADR_SYS_PRES_SET + 4, 1013f);
            // Option board value under which the panel reports an internal pressure sensor.
            _device.WriteU32(CsModbus.MOD_ADR_OPTIONBOARD, 0x0021);
            _device.WriteU32(NorveMex.MOD_ADR_INTERNAL_PRES, 1);
            _device.WriteFloat(NorveMex.MOD_ADR_INTERNAL_PRES + 2, 3.5f);
            var vm = new FaSettingsVM(_modbus).SystemPressureData;
            Assert.Equal((true, 980f, 1013f), (vm.ExtPresEnabled, vm.SysPres, vm.RefPres));
            Assert.Equal((true, 3.5f, ePressureType.Absolute), (vm.InternalPressureSensor, vm.PressureOffset, vm.PressureType));

            vm.ExtPresEnabled = false;
            vm.SysPres = 1100f;
            vm.PressureOffset = -1.5f;
            vm.PressureType = ePressureType.Relative;
            Run(vm.SetSystemPressureCommand);
            // A disabled external pressure is written as 0, and the untouched reference pressure
            // goes back unchanged.
            Assert.Equal((0u, 1100f, 1013f), (_device.ReadU32(NorveMex.MOD_ADR_SYS_PRES_SET), _device.ReadFloat(NorveMex.MOD_ADR_SYS_PRES_SET + 2), _device.ReadFloat(NorveMex.MOD_ADR_SYS_PRES_SET + 4)));
            // After Relative is chosen this register reads 0, while the seeded 1 was read as
            // Absolute.
            Assert.Equal((0u, -1.5f), (_device.ReadU32(NorveMex.MOD_ADR_INTERNAL_PRES), _device.ReadFloat(NorveMex.MOD_ADR_INTERNAL_PRES + 2)));
        }

        [Fact]
        public void CalibrationPointsFileIsSavedAndLoadedBack()
        {
            // A fresh random directory keeps runs apart; the load below shows that Save creates
            // it.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "points.xml");
            new CalPointSettings
            {
                CalPointList = new ObservableCollection<SensorCalibrationPoint> { new SensorCalibrationPoint(20f, 1000, 2000, 3000, -40f, 0.8f) },
                TempCalPoint = new SensorCalibrationPoint(45f, 1, 2, 3, -20f, 1.2f),
            }.Save(file);

            var loaded = CalPointSettings.Load(file, FileAccess.ReadWrite);

            var point = Assert.Single(loaded.CalPointList);
            // RelHum is cast for the comparison because it is not stored as a float.
            Assert.Equal((20f, 1000u, 2000u, 3000u, -40f, 0.8f), (point.Temp, point.CntR, point.CntS, point.CntM, point.FrostP, (float)point.RelHum));
            Assert.Equal((45f, -20f), (loaded.TempCalPoint.Temp, loaded.TempCalPoint.FrostP));
            Directory.Delete(Path.GetDirectoryName(file), true);
        }
    }
}
