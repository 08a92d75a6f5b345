using HumCalibration;
using Xunit;

namespace SensorServiceSoftware.Tests
{
    public class HumCalibrationTests
    {
        // 20 °C air: dew point 10 °C gives 52.6 %RH; frost point -10 °C (2.60 hPa over ice against
        // 23.39 hPa over water) gives 11.1 %RH.
        [Theory]
        [InlineData(20f, 10f, 52.6)]
        [InlineData(20f, -10f, 11.1)]
        public void CalcRelHum_MatchesHumidityTables(float temperature, float frostPoint, double relHum)
        {
            Assert.Equal(relHum, HumCalib.CalcRelHum(temperature, frostPoint), 1);
        }
    }
}
