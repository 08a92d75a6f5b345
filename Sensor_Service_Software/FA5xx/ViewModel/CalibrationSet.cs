using System;
using Utilities;
using MvvmFoundation.Wpf;

namespace Sensor_Service_Software.FA5xx.ViewModel
{
    /// <summary>
    /// coordinates process of Humidity calibration progress.
    /// </summary>
    public class CalibrationSet : ObservableObject
    {
        #region Public Type
        /// <summary>
        /// measurement and calibration state
        /// </summary>
        public enum eState
        {
            INIT,
            RUNNING,
            SAMPLING,
            OK,
            NOK
        };
        /// <summary>
        /// internal timing state
        /// </summary>
        public enum TimState
        {
            WAIT,
            SAMPLE,
            END
        };
        #endregion
        #region Public Property
        /// <summary>
        /// timing state property (get and set)
        /// </summary>
        public TimState TimingState { get => _timingState; set => _timingState = value; }
        /// <summary>
        /// state of calibration (init, running,...)
        /// </summary>
        public eState State
        {
            get => _state;
            set { _state = value; RaisePropertyChanged("State"); }
        }
        /// <summary>
        /// calibration needed for connected sensor
        /// </summary>
        public bool CalibrationNeed
        {
            get => _CalibrationNeed;
            set { _CalibrationNeed = value; RaisePropertyChanged("CalibrationNeed"); }
        }
        /// <summary>
        /// calibration progress (in %)
        /// </summary>
        public double Progress
        {
            get => _Progress;
            set { _Progress = value; RaisePropertyChanged("Progress"); }
        }
        /// <summary>
        /// time to wait in hh::mm::ss format
        /// </summary>
        public string MinutesLeft
        {
            get => _MinutesLeft;
            set { _MinutesLeft = value;  RaisePropertyChanged("MinutesLeft"); }
        }
        #endregion
        #region Private Field
        private eState _state = eState.INIT;
        private bool _CalibrationNeed = true;
        private double _Progress = 0;
        #endregion
        #region Private Field (internal)
        private DateTime StartTime, EndTime, SampleTime;
        private float _WaitTime;
        private float _SampleTime;
        private string _MinutesLeft;
        private TimState _timingState;
        #endregion

        #region Public Method
        /// <summary>
        /// Inits the internal calibration state 
        /// </summary>
        public void Init()
        {
            // Timing state and CalibrationNeed are left as they are.
            State = eState.INIT;
            MinutesLeft = "";
            Progress = 0;
        }

        /// <summary>
        /// Starts internal timing
        /// </summary>
        /// <param name="waitTime">calibartion time in minutes</param>
        /// <param name="sampleTime">sampling time in minutes</param>
        public void Start(int waitTime, int sampleTime)
        {
            _WaitTime = waitTime;
            _SampleTime = sampleTime;
            StartTime = DateTime.Now;
            // EndTime is waitTime minutes after start. SAMPLE begins sampleTime minutes before
            // EndTime. Example: waitTime 30 and sampleTime 5 give SAMPLE from minute 25 and END
            // after minute 30.
            EndTime = StartTime.AddMinutes(_WaitTime);
            // If sampleTime is larger than waitTime, this lies before StartTime, so the first
            // UpdateTime already reports SAMPLE.
            SampleTime = StartTime.AddMinutes(_WaitTime - _SampleTime);
            _timingState = TimState.WAIT;
        }
        /// <summary>
        /// updates state of internal timing
        /// </summary>
        public void UpdateTime()
        {
            var now = DateTime.Now;
            // The comparison is strict. At exactly EndTime the else branch runs with zero time
            // left and still yields 100 %.
            if (DateTime.Compare(now, EndTime) > 0)
            {
                Progress = 100;
                MinutesLeft = "0:00";
                _timingState = TimState.END;
            }
            else
            {
                // Nothing here sets the state back to WAIT. Only Start resets the timing state.
                if (DateTime.Compare(now, SampleTime) > 0)
                {
                    _timingState = TimState.SAMPLE;
                }

                var diffTime = EndTime - now;
                // Elapsed share of the whole wait. Example: waitTime 30 with 10 minutes left gives
                // (1800 - 600) / 1800 * 100 = 66.7.
                Progress = ((_WaitTime * 60.0 - diffTime.TotalSeconds) / (_WaitTime * 60.0f )) * 100.0;
                // The hh part is the hours component only, so whole days are not shown.
                MinutesLeft = diffTime.ToString(@"hh\:mm\:ss");
            }
        }
        #endregion
    }
}
