using System;
using System.Collections.Generic;
using GalleVex;
using HumCalibration;
using ModbusLib;
using SensorStandIn;
using Xunit;

namespace SensorServiceSoftware.Tests
{
    public class GalleVexTests : ConnectedStandIn
    {
        private readonly NorveMex _sensor;

        public GalleVexTests()
        {
            _sensor = new NorveMex(_modbus);
        }

        [Fact]
        public void CalibrationTableIsStoredSortedByFrostPointAndReadBack()
        {
            _sensor.setCalVal(new List<CalibrationPoint>
            {
                new CalibrationPoint(20.5f, -10f, 3000, 1000, 2000, 11.1f),
                new CalibrationPoint(21f, -40f, 3100, 1100, 2100, 0.8f),
            });

            var points = _sensor.getCalVal();

            Assert.Equal(new[] { -40f, -10f }, points.ConvertAll(p => p.FrostP));
            Assert.Equal((21f, 3100u, 1100u, 2100u, 0.8f), (points[0].Temp, points[0].CntM, points[0].CntR, points[0].CntS, (float)points[0].RelHum));
        }

        [Fact]
        public void TemperatureCompensationPointAndAmbientOffsetRoundTrip()
        {
            // The sensor keeps each block apart; in the stand-in's flat memory the blocks at
            // 62004.. overlap, so each is read back before the next is written.
            _sensor.setTempCompVal(new CalibrationPoint(45f, -20f, 3000, 1000, 2000, 1.2f), true);
            var point = new CalibrationPoint();
            Assert.True(_sensor.getTempCompVal(ref point));
            Assert.Equal((45f, -20f, 3000u, 1000u, 2000u), (point.Temp, point.FrostP, point.CntM, point.CntR, point.CntS));

            _sensor.setAmbientTempOffset(-0.75f);
            Assert.Equal(-0.75f, _sensor.getAmbientTempOffset());

            _sensor.setAutoCalTempComp(new AutoCalibrationTemperatureCompensation { Enable = true, TempLow = 15, FactorLow = 0.3f });
            var autoCal = _sensor.getAutoCalTempComp();
            Assert.Equal((true, 15f, 0.3f, 50f, 1.0f), (autoCal.Enable, autoCal.TempLow, autoCal.FactorLow, autoCal.TempHigh, autoCal.FactorHigh));
        }

        [Fact]
        public void BoundaryPacksBothFlagsInOneRegisterAndReadsBack()
        {
            _sensor.setBoundary(new Boundary { BoundaryEnable = true, AutoCalReloadEnable = true, UpperBoundary = 5f, LowerBoundary = -60f, AutoCalBndLow = -70f });

            Assert.Equal(0x0100, _device.Registers[NorveMex.MOD_ADR_BOUNDARY]);
            var boundary = _sensor.getBoundary();
            Assert.Equal((true, false, true, 5f, -60f, -70f),
                (boundary.BoundaryEnable, boundary.AutoCalEnable, boundary.AutoCalReloadEnable, boundary.UpperBoundary, boundary.LowerBoundary, boundary.AutoCalBndLow));
        }

        [Fact]
        public void OnePointCalibrationStandardOffsetAndFilterGradeRoundTrip()
        {
            var offset = new Offset { Cnt = 3, Temp = 22f, SensorDp = -41f, RefDp = -40f, RelHumOffset = 0.02f };
            _sensor.setOnePointCalibration(offset);
            var onePoint = _sensor.getOnePointCalibration();
            Assert.Equal((offset.Cnt, offset.Temp, offset.SensorDp, offset.RefDp, offset.RelHumOffset),
                (onePoint.Cnt, onePoint.Temp, onePoint.SensorDp, onePoint.RefDp, onePoint.RelHumOffset));

            offset.RefDp = -38.5f;
            _sensor.setStdOffset(offset);
            Assert.Equal(-38.5f, _sensor.getStdOffset().RefDp);

            var filter = new FilterGrade { InputFilterGrade = 4, Filter2StageGrade = 2 };
            filter.Filter2Stage[1] = new SecondStageFilter { FilterGrade = 7, Boundary = -50f, Hysteresis = 1.5f };
            _sensor.SetInputFilterGrade(filter);
            var read = _sensor.GetInputFilterGrade();
            Assert.Equal((4, 2, 7, -50f, 1.5f), ((int)read.InputFilterGrade, (int)read.Filter2StageGrade, (int)read.Filter2Stage[1].FilterGrade, read.Filter2Stage[1].Boundary, read.Filter2Stage[1].Hysteresis));
        }
    }
}
