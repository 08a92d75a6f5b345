/*
 * Checks the FT232R pin helper against the FTD2XX simulated adapter registry. It lists adapters by
 * description and COM port, drives RTS on the adapter that owns a port, and refuses a port no
 * adapter owns.
 */
using System;
using FT232R_Pins_Control;
using FTD2XX_NET;
using Xunit;

namespace SensorServiceSoftware.Tests
{
    public class FT232RPinsControlTests
    {
        public FT232RPinsControlTests()
        {
            // xUnit creates a new instance for every test, so clearing the static adapter list
            // here starts each test with no adapters.
            FTDI.ClearSimulatedAdapters();
        }

        [Fact]
        public void GetFtdiPorts_ListsAdaptersWithComPortAndDescription()
        {
            FTDI.AddSimulatedAdapter("A1", "FT232R USB UART", "COM3");
            FTDI.AddSimulatedAdapter("A2", "USB Serial Converter", "COM4");
            // The description matches, but the adapter has no COM port, so the listing drops it.
            FTDI.AddSimulatedAdapter("A3", "FT232R USB UART", "");
            FTDI.AddSimulatedAdapter("A4", "FT232R USB UART", "COM7");

            var ports = FT232RL.GetFtdiPorts("FT232R USB UART");

            // Order follows registration: A1 and A4 remain, and A2 is dropped for its description.
            Assert.Equal(new[] { "COM3", "COM7" }, ports.ConvertAll(p => p.Comport));
            Assert.Equal("A4", ports[1].SerialNumber);
        }

        [Fact]
        public void Set_RTS_DrivesTheMatchingAdapterInverted()
        {
            var other = FTDI.AddSimulatedAdapter("A1", "FT232R USB UART", "COM3");
            var adapter = FTDI.AddSimulatedAdapter("A2", "FT232R USB UART", "COM4");

            // RTS is inverted: asking for true leaves the line low, and asking for false drives it
            // high.
            FT232RL.Set_RTS("COM4", true);
            Assert.False(adapter.Rts);
            FT232RL.Set_RTS("COM4", false);
            Assert.True(adapter.Rts);
            // Only the adapter owning COM4 is driven; the one on COM3 is left untouched.
            Assert.False(other.Rts);
            // the adapter passed over is closed again, so it is still listed
            Assert.Equal(2, FT232RL.GetFtdiPorts().Count);
        }

        [Fact]
        public void Set_RTS_UnknownPortThrows()
        {
            FTDI.AddSimulatedAdapter("A1", "FT232R USB UART", "COM3");

            var ex = Assert.Throws<Exception>(() => FT232RL.Set_RTS("COM9", true));
            // Only the start of the message is checked, so text after the port name may vary.
            Assert.StartsWith("Incorrect port name COM9", ex.Message);
        }
    }
}
