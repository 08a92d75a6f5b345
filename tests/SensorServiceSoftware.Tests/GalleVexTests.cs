/*
 * Writes a calibration table and a temperature-compensation point to a NorveMex over the base
 * class's `_modbus`, then reads each back.
 */
using System.Collections.Generic;
using GalleVex;
using HumCalibration;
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
            // Points are given with frost points -10 then -40, and the read-back lists -40 first.
            // The stored order therefore does not depend on the caller's order.
            _sensor.setCalVal(new List<CalibrationPoint>
            {
                new CalibrationPoint(20.5f, -10f, 3000, 1000, 2000, 11.1f),
                new CalibrationPoint(21f, -40f, 3100, 1100, 2100, 0.8f),
            });

            var points = _sensor.getCalVal();

            Assert.Equal(new[] { -40f, -10f }, points.ConvertAll(p => p.FrostP));
            // RelHum is cast to float to compare with 0.8f, and the three counts come back
            // unsigned.
            Assert.Equal((21f, 3100u, 1100u, 2100u, 0.8f), (points[0].Temp, points[0].CntM, points[0].CntR, points[0].CntS, (float)points[0].RelHum));
        }

        [Fact]
        public void TemperatureCompensationPointIsWrittenAndReadBack()
        {
            // true is passed as the second argument. getTempCompVal returns true here and fills
            // the point passed by ref.
            _sensor.setTempCompVal(new CalibrationPoint(45f, -20f, 3000, 1000, 2000, 1.2f), true);
            var point = new CalibrationPoint();
            Assert.True(_sensor.getTempCompVal(ref point));
            Assert.Equal((45f, -20f, 3000u, 1000u, 2000u), (point.Temp, point.FrostP, point.CntM, point.CntR, point.CntS));
        }
    }
}
