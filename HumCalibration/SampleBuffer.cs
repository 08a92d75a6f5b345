using System.Collections.Generic;
using System.Linq;

namespace HumCalibration
{
    /// <summary>
    /// Running buffer of the last samples read from the sensor. It keeps at most size samples
    /// (the oldest is dropped first) and averages the newest averageCount of them.
    /// </summary>
    public class SampleBuffer
    {
        private readonly int _size;
        private readonly int _averageCount;
        private readonly Queue<double> _samples;

        public SampleBuffer(int size, int averageCount)
        {
            _size = size;
            _averageCount = averageCount;
            _samples = new Queue<double>(size);
        }

        /// <summary>
        /// Mean of the newest averageCount samples, or of all samples while fewer are held; 0 when
        /// the buffer is empty.
        /// </summary>
        public double Average
        {
            get
            {
                if (_samples.Count == 0)
                    return 0;
                return _samples.Skip(System.Math.Max(0, _samples.Count - _averageCount)).Average();
            }
        }

        public void Add(double sample)
        {
            if (_samples.Count == _size)
                _samples.Dequeue();
            _samples.Enqueue(sample);
        }

        /// <summary>
        /// Empties the buffer.
        /// </summary>
        public void Init()
        {
            _samples.Clear();
        }
    }
}
