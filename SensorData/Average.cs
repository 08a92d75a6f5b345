/*
 * Keeps a running sum and count, so Value returns their mean; setting Value restarts from one
 * sample, and Reset clears both.
 */
namespace SensorData
{
  public class Average
    {
        int _count;
        float _value;

        public float Value { get => _value/_count; set { _value = value; _count = 1; } }


        public void Add(float value)
        {
            _value += value;
            _count++;
        }

        public void Reset()
        {
            _count = 0;
            _value = 0.0f;
        }
    }
}
