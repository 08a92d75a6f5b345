namespace Sensor_Service_Software.Sensor
{
    /// <summary>
    /// A value with the minimum and maximum the sensor holds for it, read in one block.
    /// </summary>
    public class MinMaxValue
    {
        public float Value { get; set; }
        public float Min { get; set; }
        public float Max { get; set; }
    }
}
