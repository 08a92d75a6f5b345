using GalleVex;
using HumCalibration;

namespace Sensor_Service_Software.FA5xx.ViewModel
{
    /// <summary>
    /// Reads the raw counts and temperature from the sensor and keeps a running buffer of each for
    /// averaging during manual calibration.
    /// </summary>
    public class CalibrationSensor : MvvmFoundation.Wpf.ObservableObject
    {

        #region Variables

        private NorveMex _fa450Sens;
        private HumCalibration.CalibrationPoint _CalPoint;

        private uint _CntS;
        private uint _CntR;
        private uint _CntM;
        private float _temp;
        private float _Dp;
        private int ErrorCnt = 0;

        /// <summary>
        /// All four buffers are built and reset together, so their averages cover the same set of
        /// readings.
        /// </summary>
        private HumCalibration.SampleBuffer BufCntM = new HumCalibration.SampleBuffer(60, 10);
        private HumCalibration.SampleBuffer BufCntR = new HumCalibration.SampleBuffer(60,10);
        private HumCalibration.SampleBuffer BufCntS = new HumCalibration.SampleBuffer(60, 10);
        private HumCalibration.SampleBuffer BufTemp = new HumCalibration.SampleBuffer(60, 10);

        #endregion

        #region Properties

        private bool _CalibrationError = false;

        /// <summary>
        /// True when reading from the sensor failed repeatedly
        /// </summary>
        public bool CalibrationError
        {
            get { return _CalibrationError; }
            set
            {
                _CalibrationError = value;
                RaisePropertyChanged("CalibrationError");
            }
        }

        public CalibrationPoint CalPoint
        {
            get { return _CalPoint;}
            set { _CalPoint = value; }
        }

        public uint AverageCntM
        {
            get { return (uint)BufCntM.Average; }
        }
        public uint AverageCntR
        {
            get { return (uint)BufCntR.Average; }
        }
        public uint AverageCntS
        {
            get { return (uint)BufCntS.Average; }
        }

        public float TempAverage
        {
            get { return (float)BufTemp.Average; }
        }
        /// <summary>
        /// CntS value read from the sensor   
        /// </summary>
        public uint CntS
        {
            get { return _CntS; }
            set
            {
                _CntS = value;
                RaisePropertyChanged("CntS");
            }
        }

        /// <summary>
        /// CntR value read from the sensor
        /// </summary>
        public uint CntR
        {
            get { return _CntR; }
            set
            {
                _CntR = value;
                RaisePropertyChanged("CntR");
            }
        }

        /// <summary>
        /// CntM value read from the sensor
        /// </summary>
        public uint CntM
        {
            get { return _CntM; }
            set
            {
                _CntM = value;
                RaisePropertyChanged("CntM");
            }
        }

        /// <summary>
        /// Temp value read from the sensor
        /// </summary>
        public float Temp
        {
            get { return _temp; }
            set
            {
                _temp = value;
                RaisePropertyChanged("Temp");
            }
        }
        /// <summary>
        /// Dp value
        /// </summary>
        public float Dp
        {
            get { return _Dp; }
            set
            {
                _Dp = value;
                RaisePropertyChanged("Dp");
            }
        }

        #endregion

        #region Constructor and Methodes

        public CalibrationSensor(NorveMex modbus)
        {
            _fa450Sens = modbus;
            CalPoint = new HumCalibration.CalibrationPoint();
        }


        public void GetCalibValues()
        {
            try
            {
                // All values are read first, then each is stored in its bindable property and
                // added to its buffer, so a read that throws adds to no buffer.
                uint cntM = _fa450Sens.getCntM();
                CntRs cntRS = _fa450Sens.getCntRS();
                float temp = _fa450Sens.getTemp();
                BufCntM.Add(CntM = cntM);
                BufCntR.Add(CntR = cntRS.CntR);
                BufCntS.Add(CntS = cntRS.CntS);
                BufTemp.Add(Temp = temp);
                // A successful read resets the error count, so only consecutive failures count.
                ErrorCnt = 0;
            }
            catch
            {
                // The flag is set on the fifth consecutive failure: the post-increment compares
                // the old count against 3. The flag is never cleared here.
                if (ErrorCnt++ > 3)
                    CalibrationError = true;
            }
        }
        
   /// <summary>
   /// Resets the sample buffers of the calibration values
   /// </summary>
        public void ResetCalibValues()
        {
            BufCntR.Init();
            BufCntS.Init();
            BufCntM.Init();
            BufTemp.Init();

            
        }

        #endregion
    }
}
