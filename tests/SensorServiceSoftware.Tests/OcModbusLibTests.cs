using System;
using ModbusLib;
using OcModbusLib;
using OcModbusLib.Data;
using SensorStandIn;
using Xunit;

namespace SensorServiceSoftware.Tests
{
    public class OcModbusLibTests
    {
        [Fact]
        public void PidCalibrationDataIsWrittenAndReadBack()
        {
            using var device = new StandInSensor();
            var modbus = new CsModbus("127.0.0.1", (ushort)device.StartTcp());
            using var oc = new OcModbus(modbus);
            oc.Connect();

            var item = new PidCalibrationItem { PointNumber = 2 };
            for (int i = 0; i < 16; i++) item.Points[i] = new PidCalibrationPoint { Raw = i * 10.5f, Reference = i + 0.25f };
            item.CalibrationCondition.PressureProcess = 1013.25f;
            item.Parameters[9] = -3.5f;
            oc.setPidCalibrationItem(item, 14);
            var read = oc.getPidCalibrationItem(14);
            Assert.Equal(2u, read.PointNumber);
            Assert.Equal((147f, 14.25f), (read.Points[14].Raw, read.Points[14].Reference));
            Assert.Equal(0f, read.Points[15].Raw); // only 15 of the 16 points are transferred
            Assert.Equal((1013.25f, -3.5f), (read.CalibrationCondition.PressureProcess, read.Parameters[9]));

            oc.setPidCalibrationDescription(new PidCalibrationDescription { Date = new DateTime(2024, 5, 6, 7, 8, 9), Name = "Isobutylene", FactoryLock = true, CalibrationType = 3 }, 1);
            var description = oc.getPidCalibrationDescription(1);
            Assert.Equal((new DateTime(2024, 5, 6, 7, 8, 9), "Isobutylene", true, 3u), (description.Date, description.Name, description.FactoryLock, description.CalibrationType));

            oc.setPidCalibrationParameter(new PidCalibrationParameter { PidIdentifier = "PID-A7", SelectedGas = 4, PidZero_mV = 12.5f, PidTk_mV = 0.125f });
            var parameter = oc.getPidCalibrationParameter();
            Assert.Equal(("PID-A7", 4u, 12.5f, 0.125f), (parameter.PidIdentifier, parameter.SelectedGas, parameter.PidZero_mV, parameter.PidTk_mV));

            Assert.Throws<IndexOutOfRangeException>(() => oc.getPidCalibrationItem(15));
        }
    }
}
