/*
 * Tests CS_Sensor against the register map in Branding.json from the test output folder, and the
 * connection settings' save/load round trip through Utilities.Settings. CsSensorTests seeds
 * registers through `_device` and picks the configuration whose Signature equals the one the
 * device reports. It then checks factory data, display, extended and raw values, and display
 * units. ConnectionSettingsTests saves to a fresh temp folder and loads the file back.
 */
using System;
using System.IO;
using System.Linq;
using ModbusLib;
using Newtonsoft.Json;
using Sensor_Service_Software.Model;
using Sensor_Service_Software.Sensor;
using Xunit;

namespace SensorServiceSoftware.Tests
{
    public class CsSensorTests : ConnectedStandIn
    {
        /// <summary>
        /// Branding.json is read from AppContext.BaseDirectory, and a missing file makes
        /// File.ReadAllText throw.
        /// </summary>
        internal static Branding ShippedBranding() => JsonConvert.DeserializeObject<Branding>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Branding.json")));

        [Fact]
        public void SensorFromBrandingReadsFactoryDataValuesAndDisplayUnits()
        {
            // These seed the first extended value with its min and max, the first raw value, and
            // the temperature's display unit index.
            _device.WriteFloat(1200, 9.5f); _device.WriteFloat(1202, -3f); _device.WriteFloat(1204, 12f);
            _device.WriteU32(61000, 123456);
            _device.WriteU32(2200, 2);   // display unit index of the temperature: °F
            // The configuration is matched on the application code signature the device reports.
            // Single throws if none or more than one entry has it.
            uint signature = _modbus.GetCodeSignatureApp();
            var sensor = new CS_Sensor(_modbus, ShippedBranding().SupportedSensors.Single(s => s.Signature == signature), null);

            var factory = sensor.GetFactoryData();
            Assert.Equal("21050123", factory["SerialNumber"]);
            Assert.Equal(new DateTime(2021, 3, 15), ((DateTime)factory["ProductionDate"]).Date);
            sensor.UpdateDisplayValues();
            // 21.5 and 45.2 are values a fresh device already holds. They are compared to three
            // decimal places.
            Assert.Equal(21.5f, sensor.DisplayValues[0].Value, 3);
            Assert.Equal(45.2f, sensor.DisplayValues[1].Value, 3);
            sensor.UpdateExtendedValues();
            Assert.Equal((9.5f, -3f, 12f), (sensor.ExtendedValues[0].Value, sensor.ExtendedValues[0].Min, sensor.ExtendedValues[0].Max));
            sensor.UpdateRawValues();
            Assert.Equal(123456f, sensor.RawValues[0].Value);

            sensor.GetDisplayUnits();
            Assert.Equal("°F", sensor.DisplayValues[0].DisplayUnit);
            // Choosing °C and writing stores index 1 at 2200, next to 2 for °F.
            sensor.DisplayValues[0].DisplayUnit = "°C";
            sensor.SetDisplayUnits();
            Assert.Equal(1u, _device.ReadU32(2200));
        }

        [Fact]
        public void StoredUnitChoiceSelectsTheRegisterItIsReadFrom()
        {
            // CsModbus() is never connected here, so only the constructor's use of the stored unit
            // settings is tested.
            var configuration = ShippedBranding().SupportedSensors[0];
            var unitSetting = new ValueUnitSetting { Signature = configuration.Signature };
            // The test expects UnitIndex 1 to move Temperature to register 1002, and
            // DisplayValues[2] to read from 1006 with Dew point set to -1.
            unitSetting.DisplayValuesSettings.Add(new ValueSetting { Name = "Temperature", UnitIndex = 1 });
            unitSetting.DisplayValuesSettings.Add(new ValueSetting { Name = "Dew point", UnitIndex = -1 });

            var sensor = new CS_Sensor(new CsModbus(), configuration, unitSetting);

            Assert.Equal(1002, sensor.DisplayValues[0].SelectedRegisterUnit.Register);
            Assert.Equal(1006, sensor.DisplayValues[2].SelectedRegisterUnit.Register);
            // GetValueUnitSettings gives the stored index back unchanged.
            Assert.Equal(1, sensor.GetValueUnitSettings().DisplayValuesSettings[0].UnitIndex);
        }
    }

    public class ConnectionSettingsTests
    {
        /// <summary>
        /// ProgramSettings itself cannot load here: its WindowSettingsModel holds WPF's WindowState.
        /// The connection settings it keeps go through the same Settings&lt;T&gt; file.
        /// </summary>
        public class SettingsFile : Utilities.Settings<SettingsFile>
        {
            public SettingsModel Settings = new SettingsModel();
        }

        [Fact]
        public void ConnectionSettingsAreSavedAndLoadedBackAndAMissingFileThrows()
        {
            // A new GUID folder per run keeps the path unique. The test needs Save to create the
            // missing folders under it.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "Settings", "ProgramSettings.xml");
            var saved = new SettingsFile();
            saved.Settings.IsModbusTcpChecked = true;
            saved.Settings.IpAddressBytes = new byte[] { 127, 0, 0, 1 };
            saved.Settings.SerialPortSettings.PortName = "COM7";
            saved.Settings.SerialPortSettings.Baudrate = 9600;
            saved.Settings.SerialPortSettings.Parity = System.IO.Ports.Parity.Even;
            saved.Settings.ValueUnitSettings.Add(new ValueUnitSetting { Signature = 7 });
            saved.Settings.SelectedTheme = eTheme.Dark;
            saved.Save(file);

            SettingsModel loaded = SettingsFile.Load(file, FileAccess.ReadWrite).Settings;

            Assert.True(loaded.IsModbusTcpChecked);
            Assert.Equal(new byte[] { 127, 0, 0, 1 }, loaded.IpAddressBytes);
            Assert.Equal(("COM7", 9600, System.IO.Ports.Parity.Even), (loaded.SerialPortSettings.PortName,
                loaded.SerialPortSettings.Baudrate, loaded.SerialPortSettings.Parity));
            Assert.Equal(7u, loaded.ValueUnitSettings.Single().Signature);
            Assert.Equal(eTheme.Dark, loaded.SelectedTheme);
            // Loading a path that does not exist throws FileNotFoundException rather than
            // returning defaults.
            Assert.Throws<FileNotFoundException>(() => SettingsFile.Load(file + ".missing", FileAccess.Read));
        }
    }
}
