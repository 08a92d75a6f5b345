/*
 * Provides the view models for one calibration item. ObservableFloat makes a single float
 * bindable. PidCalibrationItemVM holds a condition view model, 15 point view models and 10
 * ObservableFloat parameters, all created in its constructor. Set copies device data into these
 * children by position, and Get copies the children back into Data before returning it.
 */
using System.Collections.Generic;

using MvvmFoundation.Wpf;

using MvvM_Helpers.ViewModel;
using OcModbusLib.Data;

namespace Sensor_Service_Software.Oc.ViewModel
{
    public class ObservableFloat : ObservableObject
    {
        private float _value;
        public float Value
        {
            get => _value;
            set
            {
                // Raises a notification only on a real change. Because NaN never equals NaN,
                // assigning NaN raises a notification every time.
                if (_value == value) return;
                _value = value;
                RaisePropertyChanged("Value");
            }
        }
    }

    public class PidCalibrationItemVM : DataViewModel<PidCalibrationItem>
    {
        public List<PidCalibrationPointVM> Points { get; set; } = new List<PidCalibrationPointVM>();
        public PidCalibrationConditionVM CalibrationCondition { get; set; } = new PidCalibrationConditionVM();
        public List<ObservableFloat> Parameters { get; set; } = new List<ObservableFloat>();

        public PidCalibrationItemVM()
        {
            Data = new PidCalibrationItem();
            for (var i = 0; i < 15; i++)
                Points.Add(new PidCalibrationPointVM());

            for (var i = 0; i < 10; i++)
                Parameters.Add(new ObservableFloat());
        }

        public uint PointNumber
        {
            get { return Data.PointNumber; }
            set
            {
                Data.PointNumber = value;
                RaisePropertyChanged("PointNumber");
            }
        }

        /// <summary>
        /// This hides the base Set with `new`, so a call through a
        /// DataViewModel&lt;PidCalibrationItem&gt; reference skips the copying into the children.
        /// data.Points must hold at least 15 entries and data.Parameters at least 10; any extra
        /// entries are ignored.
        /// </summary>
        public new void Set(PidCalibrationItem data)
        {
            CalibrationCondition.Set(data.CalibrationCondition);
            var i = 0;
            foreach (var vm in Points)
                vm.Set(data.Points[i++]);

            i = 0;
            foreach (var vm in Parameters)
                vm.Value = data.Parameters[i++];

            base.Set(data);
        }

        /// <summary>
        /// Also hides the base method. The condition's own Data object is assigned, not copied, so
        /// Data.CalibrationCondition and CalibrationCondition.Data become the same instance.
        /// Data.Points and Data.Parameters must have room for 15 and 10 entries.
        /// </summary>
        public new PidCalibrationItem Get()
        {
            Data.CalibrationCondition = CalibrationCondition.Data;

            var i = 0;
            foreach (var vm in Points)
                Data.Points[i++] = vm.Get();

            i = 0;
            foreach (var vm in Parameters)
                Data.Parameters[i++] = vm.Value;

            return base.Get();
        }
    }
}
