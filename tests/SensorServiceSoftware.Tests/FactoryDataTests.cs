/*
 * Writes factory fields through FactoryDataModel and reads them back, writes the KM customer
 * fields and shows them through CS_Sensor, and checks the super-user password against a SHA-256
 * hex reference. The sensor tests use the connection from the base class; the password test calls
 * a static method and needs none.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using ModbusLib;
using Sensor_Service_Software.Model;
using Sensor_Service_Software.Sensor;
using SensorData;
using Sensor_Service_Software.ViewModel;
using Xunit;

namespace SensorServiceSoftware.Tests
{
    public class FactoryDataTests : ConnectedStandIn
    {
        /// <summary>
        /// A write goes to the field's production copy (60000 + 2 * address) as a secure register; the
        /// sensor then shows it at the read address, which the stand-in does not emulate.
        /// </summary>
        [Fact]
        public void FactoryFieldsAreWrittenToTheirProductionCopyAndReadBack()
        {
            // The date is given in UTC and converted to local time below, so the expected string
            // and Unix time match whatever zone the machine uses.
            var date = new DateTime(2023, 6, 1, 12, 0, 0, DateTimeKind.Utc);
            foreach (var (field, value, address, raw) in new[] {
                ("SerialNumber", "22010777", CsModbus.MOD_ADR_SERIAL, 22010777u),
                ("PartNumber", "00700123", CsModbus.MOD_ADR_PART_NUM, 700123u),
                ("ProductionDate", date.ToLocalTime().ToString(), CsModbus.MOD_ADR_PRODUCTION_DATE, (uint)CsModbus.ToUnixtime(date.ToLocalTime())) })
            {
                var model = new FactoryDataModel(_modbus) { Caption = field, Value = value };
                model.SetCommand.Execute(field);
                // The production copy of address a lies at PRODOFFSET_BASIC + 2a.
                ushort production = (ushort)(CsModbus.PRODOFFSET_BASIC + 2 * address);
                // The copy holds the value low word first.
                Assert.Equal(raw, _device.Registers[production] | (uint)_device.Registers[production + 1] << 16);

                _device.WriteU32(address, raw);
                // Cleared so that only the Get command can fill it again.
                model.Value = null;
                model.GetCommand.Execute(field);
                // Read-back formats the raw number again, so 700123 comes back as "00700123".
                Assert.Equal(value, model.Value);
            }
            // The factory register is left nonzero after the factory writes.
            Assert.NotEqual(0, _device.Registers[CsModbus.MOD_ADR_FACTORY]);
        }

        [Fact]
        public void KmCustomerDataIsWrittenByItsFactoryRowsAndShownBySensor()
        {
            // The only KM entry among the shipped branding's supported sensors.
            var km = CsSensorTests.ShippedBranding().SupportedSensors.Single(s => SensorType.GetFamily(s.Signature) == eFamily.KM);
            foreach (var (field, value) in new[] { ("CustomerSerial", "4711"), ("MaterialNumber", "MAT-0815") })
            {
                new FactoryDataModel(_modbus) { Caption = field, Value = value }.SetCommand.Execute(field);
                var row = new FactoryDataModel(_modbus) { Caption = field };
                row.GetCommand.Execute(field);
                Assert.Equal(value, row.Value);
            }

            // CS_Sensor reads the same values back through its own customer-data path.
            var data = new CS_Sensor(_modbus, km, null).GetCustomerSpecificData();
            Assert.Equal(("4711", "MAT-0815"), (data["CustomerSerial"], data["MaterialNumber"]));
        }

        [Fact]
        public void SuperUserPasswordIsRefusedWhenWrongAndWhileNoReferenceIsSet()
        {
            var password = new NetworkCredential("", "right").SecurePassword;
            string reference = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("right")));

            // A lower-case reference still matches, so the hex comparison ignores case.
            Assert.True(MainWindowVM.IsSuperUserPassword(password, reference.ToLowerInvariant()));
            Assert.False(MainWindowVM.IsSuperUserPassword(new NetworkCredential("", "wrong").SecurePassword, reference));
            // With an empty reference, even the right password is refused.
            Assert.False(MainWindowVM.IsSuperUserPassword(password, string.Empty));
            // A null password is refused instead of throwing.
            Assert.False(MainWindowVM.IsSuperUserPassword(null, reference));
        }
    }
}
