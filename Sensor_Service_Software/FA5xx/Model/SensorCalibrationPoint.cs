/*
 * One sensor calibration point: a temperature, three counter values, a frost point and a relative
 * humidity. Each property setter raises PropertyChanged on every assignment, even when the value
 * is the same, so bound views update.
 */
using MvvmFoundation.Wpf;

namespace Sensor_Service_Software.FA5xx.Model
{
    public class SensorCalibrationPoint : ObservableObject
    {
        private float _temp;
        private uint _cntM;
        private uint _cntR;
        private uint _cntS;
        private float _frostP;
        private double _relHum;

        public SensorCalibrationPoint() { ; }

        /// <summary>
        /// Copies each field directly, so the copy is separate from cp and no PropertyChanged is
        /// raised; a null cp throws.
        /// </summary>
        public SensorCalibrationPoint(SensorCalibrationPoint cp)
        {
            _temp = cp._temp;
            _cntR = cp._cntR;
            _cntS = cp._cntS;
            _cntM = cp._cntM;
            _frostP = cp._frostP;
            _relHum = cp._relHum;
        }

        /// <summary>
        /// The counter parameters come in the order R, S, M, which is not the order of the
        /// properties. relHum is a float and is widened to the double field.
        /// </summary>
        public SensorCalibrationPoint(float temp, uint cntr, uint cnts, uint cntm, float fp, float relHum)
        {
            _temp = temp;
            _cntR = cntr;
            _cntS = cnts;
            _cntM = cntm;
            _frostP = fp;
            _relHum = relHum;
        }

        public float Temp { get => _temp; set { _temp = value; RaisePropertyChanged("Temp"); } }
        public uint CntM { get => _cntM; set { _cntM = value; RaisePropertyChanged("CntM"); } }
        public uint CntR { get => _cntR; set { _cntR = value; RaisePropertyChanged("CntR"); } }
        public uint CntS { get => _cntS; set { _cntS = value; RaisePropertyChanged("CntS"); } }
        public float FrostP { get => _frostP; set { _frostP = value; RaisePropertyChanged("FrostP"); } }

        public double RelHum { get => _relHum; set { _relHum = value; RaisePropertyChanged("RelHum"); } }
    }
}
