/*
 * Exercises the oil, calibration, offset and PID-calibration view models against the registers of
 * a device that `_device` and `_modbus` reach, both supplied by the ConnectedStandIn base class.
 * Each test seeds registers directly through `_device` and then builds a view model over a fresh
 * protocol wrapper, so its constructor reads those registers. It then edits the view model, runs
 * its Set command and reads the raw registers back. Last, it changes a register behind the view
 * model's back and runs the Get command, which can only pass if the value is read from the device
 * again. Floats take two registers each, so consecutive floats sit two addresses apart (5000,
 * 5002, 5004).
 */
using System;
using System.Collections.Generic;
using ModbusLib;
using OcModbusLib;
using OcModbusLib.Data;
using Sensor_Service_Software.DeviceSpecific.ViewModel;
using Sensor_Service_Software.FO5xx;
using Sensor_Service_Software.FO5xx.ViewModel;
using Sensor_Service_Software.KM;
using Sensor_Service_Software.KM.ViewModel;
using Sensor_Service_Software.Oc.ViewModel;
using Sensor_Service_Software.OI5xx.ViewModel;
using SensorData;
using SensorStandIn;
using Xunit;

namespace SensorServiceSoftware.Tests
{
    /// <summary>
    /// `_device` gives direct register access and `_modbus` is the client connection. The tests
    /// write through one and check through the other.
    /// </summary>
    public class FoKmOcPanelTests : ConnectedStandIn
    {

        [Fact]
        public void OilParametersAndOilSelectionAreReadAndWritten()
        {
            // A, B and Temperature are seeded before the view model exists because the assertion
            // two lines down expects its constructor to have read them.
            _device.WriteFloat(5000, 1.5f); _device.WriteFloat(5002, 2.5f); _device.WriteFloat(5004, 30f);
            var parameters = new FoOilParameterVM(new FoModbus(_modbus));
            Assert.Equal((1.5f, 2.5f, 30f), (parameters.OilParameter.A, parameters.OilParameter.B, parameters.OilParameter.Temperature));

            parameters.OilParameter.A = -1663.33f; parameters.OilParameter.B = 7.36f; parameters.OilParameter.Temperature = 20;
            // The command writes all three edited properties back to the same three floats. The
            // null argument is not used by the test.
            parameters.SetOilParameterCommand.Execute(null);
            Assert.Equal((-1663.33f, 7.36f, 20f), (_device.ReadFloat(5000), _device.ReadFloat(5002), _device.ReadFloat(5004)));

            // the values written above are the transformer preset, so the selection finds it
            var selection = new FoOilSelectionVM(new FoModbus(_modbus));
            Assert.Equal("Transformer", selection.SelectedOil.Name);
            // Picking another preset and running Set replaces the whole block with that preset's
            // A, B and temperature, -979.96, 5.85 and 20.
            selection.SelectedOil = selection.Oils[1];
            selection.SetOilParameterCommand.Execute(null);
            Assert.Equal((-979.96f, 5.85f, 20f), (_device.ReadFloat(5000), _device.ReadFloat(5002), _device.ReadFloat(5004)));

            // Only A changes on the device, so the block no longer matches any preset. Both view
            // models must read it again on Get for the checks below.
            _device.WriteFloat(5000, 3f);
            parameters.GetOilParameterCommand.Execute(null);
            selection.GetOilParameterCommand.Execute(null);
            Assert.Equal(3f, parameters.OilParameter.A);
            // values matching no preset select Custom, which this panel does not write
            Assert.Equal("Custom", selection.SelectedOil.Name);
            Assert.False(selection.SetOilParameterCommand.CanExecute(null));
        }

        [Fact]
        public void FoCalibrationTableIsEditedWrittenAndReadBack()
        {
            // The count reads 0 here, so the device's table starts empty.
            var calibration = new FoCalibrationVM(new FoModbus(_modbus));
            Assert.Equal(0, calibration.CalibrationCnt);
            // Three adds, with and without an index argument, give three rows. Rows 0 and 2 get
            // values and the middle row is deleted, so two rows reach the device.
            calibration.AddCalibrationItemCmd.Execute(null);
            calibration.AddCalibrationItemCmd.Execute(0);
            calibration.AddCalibrationItemCmd.Execute(1);
            calibration.Calibration[0].Raw = 1.5f; calibration.Calibration[0].Calibration = 10f;
            calibration.Calibration[2].Raw = 4.5f; calibration.Calibration[2].Calibration = 40f;
            calibration.DeleteCalibrationItemCmd.Execute(1);
            // The block starts at 0xF230 with a time word pair, then the row count at 0xF232, then
            // Raw/Calibration float pairs from 0xF234, two registers per float.
            calibration.SetCalibrationCmd.Execute(null);

            Assert.Equal(2u, _device.ReadU32(0xF232));
            Assert.Equal((1.5f, 10f, 4.5f, 40f), (_device.ReadFloat(0xF234), _device.ReadFloat(0xF236), _device.ReadFloat(0xF238), _device.ReadFloat(0xF23A)));
            // The time stored is the moment of writing, converted with CsModbus.ToCSharpTime, so
            // it is checked within a minute either side of now rather than exactly.
            Assert.InRange(CsModbus.ToCSharpTime(_device.ReadU32(0xF230)), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            // This changes the second row's calibration value on the device only.
            // GetCalibrationCmd must bring it into row 1.
            _device.WriteFloat(0xF23A, 41f);
            calibration.GetCalibrationCmd.Execute(null);
            Assert.Equal(2, calibration.CalibrationCnt);
            Assert.Equal((4.5f, 41f), (calibration.Calibration[1].Raw, calibration.Calibration[1].Calibration));

            // an unprogrammed table (count all ones) shows the ten pairs that the block holds
            _device.WriteU32(0xF232, 0xFFFFFFFF);
            Assert.Equal(10, new FoCalibrationVM(new FoModbus(_modbus)).CalibrationCnt);
        }

        [Fact]
        public void KmOffsetsOfAListedKmTypeAreReadAndWritten()
        {
            uint signature = 0x71482185; // KM PA/A: not KM69, not KM 51
            // This guards the premise: the null panels checked below are only meaningful if this
            // signature still maps to KM_PA_A.
            Assert.Equal(eType.KM_PA_A, SensorType.GetType(signature));
            // Factory offsets are at 0xF248 and 0xF24A, user offsets at 0x0842 and 0x0844, one
            // float each, seeded before the view models read them.
            _device.WriteFloat(0xF248, 0.5f); _device.WriteFloat(0xF24A, -1.25f);
            _device.WriteFloat(0x0842, 0.25f); _device.WriteFloat(0x0844, 2f);

            // KmServiceVM is looked up by its full name in the assembly that holds KmSettingsVM.
            // It is built with the connection, the signature and null. If the name no longer
            // resolves, GetType returns null and CreateInstance throws.
            var serviceType = typeof(KmSettingsVM).Assembly.GetType("Sensor_Service_Software.DeviceSpecific.ViewModel.KmServiceVM");
            object service = Activator.CreateInstance(serviceType, _modbus, signature, null);
            var factory = (KmFactoryOffsetsVM)serviceType.GetProperty("FactoryOffsetsData").GetValue(service);
            // For this type the service exposes no filter-grade panel and the settings expose no
            // system-pressure panel.
            Assert.Null(serviceType.GetProperty("FilterGradeData").GetValue(service));
            var settings = new KmSettingsVM(_modbus, signature);
            Assert.Null(settings.SystemPressureData);
            var user = settings.UserOffsetsData;

            // Offsets are listed Temperature then Pressure, matching the float pairs at 0xF248 and
            // 0xF24A in that order.
            Assert.Equal(new[] { "Temperature", "Pressure" }, new[] { factory.Offsets[0].Name, factory.Offsets[1].Name });
            Assert.Equal(2, user.Offsets.Count);
            Assert.Equal((0.5f, -1.25f, 0.25f, 2f), (factory.Offsets[0].Value, factory.Offsets[1].Value, user.Offsets[0].Value, user.Offsets[1].Value));

            // One value per panel is edited. The next assertion shows each Set lands in its own
            // register pair and leaves the unedited values as they were.
            factory.Offsets[1].Value = 3.5f;
            factory.SetOffsetsCommand.Execute(null);
            user.Offsets[0].Value = -0.75f;
            user.SetOffsetsCommand.Execute(null);
            Assert.Equal((0.5f, 3.5f, -0.75f, 2f), (_device.ReadFloat(0xF248), _device.ReadFloat(0xF24A), _device.ReadFloat(0x0842), _device.ReadFloat(0x0844)));

            // This changes the device only, so GetOffsetsCommand must read the user pair again.
            _device.WriteFloat(0x0844, 9f);
            user.GetOffsetsCommand.Execute(null);
            Assert.Equal(9f, user.Offsets[1].Value);
        }

        [Fact]
        public void OcPidCalibrationIsReadWrittenAndLocked()
        {
            // Slot 3 gets a description, an item, and a parameter block, all written straight
            // through OcModbus before the view model reads them.
            var oc = new OcModbus(_modbus);
            oc.setPidCalibrationDescription(new PidCalibrationDescription { Date = new DateTime(2024, 5, 6), Name = "Isobutylene", CalibrationType = 2 }, 3);
            oc.setPidCalibrationParameter(new PidCalibrationParameter { PidIdentifier = "PID-A7", SelectedGas = 3, PidZero_mV = 12.5f });
            // The item has two points and only Points[1].Raw is set. Points[0] keeps its default
            // until it is edited further down.
            var item = new PidCalibrationItem { PointNumber = 2 };
            item.Points[1].Raw = 7.5f;
            oc.setPidCalibrationItem(item, 3);

            var calibration = new OcCalibrationVM(oc); // shows the description of the slot the sensor selects
            Assert.Equal((ushort)3, calibration.CalibrationDescriptionSelectedIndex);
            Assert.Equal(("Isobutylene", "PID-A7", 12.5f), (calibration.SelectedCalibrationDescription.Name, calibration.CalibrationParameter.PidIdentifier, calibration.CalibrationParameter.PidZero_mV));
            // Running the selection-changed command fills SelectedCalibrationItem with the slot-3
            // item written above.
            calibration.CalibrationDescriptionComboboxSelectionChangedCommand.Execute(null);
            Assert.Equal((2u, 7.5f), (calibration.SelectedCalibrationItem.PointNumber, calibration.SelectedCalibrationItem.Points[1].Raw));

            // Switching to slot 5 and then editing makes SetCommand write the description under
            // slot 5 and record 5 as the selected slot.
            calibration.CalibrationDescriptionSelectedIndex = 5;
            calibration.SelectedCalibrationDescription.Name = "Toluene";
            calibration.SelectedCalibrationItem.Points[0].Raw = 1.25f;
            calibration.SetCommand.Execute(null);
            // The name is read with length 12 from two registers into the block at 31005, and the
            // selected slot index 5 from 30500 + 12.
            Assert.Equal(("Toluene", 5u), (_device.ReadString(31005 + 2, 12), _device.ReadU32(30500 + 12)));
            // The item keeps the 7.5 loaded from slot 3 next to the new 1.25, because SetCommand
            // writes the item the view model holds. Its count is at 32005 and its Raw values sit
            // four registers apart from 32007.
            Assert.Equal((2u, 1.25f, 7.5f), (_device.ReadU32(32005), _device.ReadFloat(32005 + 2), _device.ReadFloat(32005 + 6)));

            // The same command runs once checked and once unchecked. Only the final state is
            // asserted, with both 33004 and 33006 holding slot number 5.
            calibration.SelectedCalibrationDescription.FactoryLock = true;
            calibration.FactoryLockCheckboxCheckedCommand.Execute(null);
            calibration.SelectedCalibrationDescription.FactoryLock = false;
            calibration.FactoryLockCheckboxCheckedCommand.Execute(null);
            Assert.Equal((5u, 5u), (_device.ReadU32(33004), _device.ReadU32(33006)));
        }

        [Fact]
        public void OcPidCalibrationItemCarriesFifteenPointsInFifteenSlots()
        {
            var oc = new OcModbus(_modbus);
            var item = new PidCalibrationItem();
            // Sixteen points are written, but only indices 0 to 14 come back. Point 15 reads as 0,
            // and slot index 15 is refused with IndexOutOfRangeException.
            for (int i = 0; i < 16; i++) item.Points[i] = new PidCalibrationPoint { Raw = i + 0.5f };
            oc.setPidCalibrationItem(item, 14);
            var read = oc.getPidCalibrationItem(14);
            Assert.Equal((14.5f, 0f), (read.Points[14].Raw, read.Points[15].Raw));
            Assert.Throws<IndexOutOfRangeException>(() => oc.getPidCalibrationItem(15));
        }

        [Fact]
        public void OcCalibrationAdjustmentIsReadAndWritten()
        {
            // Offset and ResponseFactor are consecutive floats at 33500 and 33502. They are seeded
            // before construction because the constructor reads them.
            _device.WriteFloat(33500, 0.5f); _device.WriteFloat(33502, 1.25f);
            var adjustment = new OcCalibrationAdjustmentVM(new OcModbus(_modbus));
            Assert.Equal((0.5f, 1.25f), (adjustment.CalibrationAdjustment.Offset, adjustment.CalibrationAdjustment.ResponseFactor));

            var changed = new List<string>();
            // Recording PropertyChanged names shows whether Get notifies bindings, not just
            // updates the stored value.
            adjustment.CalibrationAdjustment.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            _device.WriteFloat(33500, -2f);
            adjustment.GetCommand.Execute(null);
            Assert.Equal(-2f, adjustment.CalibrationAdjustment.Offset);
            // An empty property name is accepted because INotifyPropertyChanged uses it to signal
            // that every property changed.
            Assert.Contains(changed, name => name == "" || name == "Offset"); // the shown offset is refreshed

            adjustment.CalibrationAdjustment.ResponseFactor = 0.9f;
            // Set writes both floats. The offset is still -2, the value from the last Get.
            adjustment.SetCommand.Execute(null);
            Assert.Equal((-2f, 0.9f), (_device.ReadFloat(33500), _device.ReadFloat(33502)));
        }
    }
}
