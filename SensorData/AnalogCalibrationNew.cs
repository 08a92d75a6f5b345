namespace SensorData
{
    /// <summary>
    /// Analog Calibration object for the KM AA/A
    /// </summary>
    public class AnalogCalibrationNew : MvvmFoundation.Wpf.ObservableObject
    {
        private float _CurrentLow;
        private float _CurrentLowIs;
        private float _CurrentHigh;
        private float _CurrentHighIs;


        /// <summary>
        /// Defaults describe an ideal loop, with each target equal to its measured value at 4 and
        /// 20 mA.
        /// </summary>
        public AnalogCalibrationNew(float currentLow = 4f, float currentLowIs = 4, float currentHigh = 20, float currentHighIs = 20)
        {
            _CurrentLow = currentLow;
            _CurrentLowIs = currentLowIs;
            _CurrentHigh = currentHigh;
            _CurrentHighIs = currentHighIs;
        }

        /// <summary>
        /// Displayed current low Value from sensor
        /// </summary>
        public float CurrentLow
        {
            get => _CurrentLow;
            set
            {
                _CurrentLow = value;
                RaisePropertyChanged("CurrentLow");
            }

        }

        /// <summary>
        /// actual value from current loop
        /// </summary>
        public float CurrentLowIs
        {
            get => _CurrentLowIs;
            set
            {
                _CurrentLowIs = value;
                RaisePropertyChanged("CurrentLowIs");
            }
        }

        /// <summary>
        /// Displayed current high Value from sensor
        /// </summary>
        public float CurrentHigh
        {
            get => _CurrentHigh;
            set
            {
                _CurrentHigh = value;
                RaisePropertyChanged("CurrentHigh");
            }
        }
        /// <summary>
        /// actual value from current loop
        /// </summary>
        public float CurrentHighIs
        {
            get => _CurrentHighIs;
            set
            {
                _CurrentHighIs = value;
                RaisePropertyChanged("CurrentHighIs");
            }
        }

    }
}
