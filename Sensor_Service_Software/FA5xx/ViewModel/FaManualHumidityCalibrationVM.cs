/*
 * Runs one timed measurement for a single calibration point on a background task and hands the
 * averaged readings back to the table. Start launches Calibration, which polls the sensor through
 * CalibrationSensor every 500 ms. It discards what was gathered during the wait phase and leaves
 * the sample-phase averages in a working copy of the point. Status changes are queued to the UI
 * thread, where they set the Start, Stop and Apply gates. Only Apply copies the working values
 * into the caller's point and then sends "RetCalib" and "CalibrationClose"; Close and Stop leave
 * the original untouched.
 */
using System;
using Sensor_Service_Software.FA5xx.Model;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Threading;
using Utilities;
using Sensor_Service_Software.Settings;
using System.Windows.Input;
using MvvmFoundation.Wpf;

namespace Sensor_Service_Software.FA5xx.ViewModel
{
    public class FaManualHumidityCalibrationVM : ObservableObject
    {
        #region CalibrationPoint

        /// <summary>
        /// Captured in the constructor, so the view model must be created on the UI thread for
        /// queued status updates and error reports to run there.
        /// </summary>
        private readonly Dispatcher _dispatcher;

       

        private int _WaitTime;
        public int WaitTime
        {
            get { return _WaitTime; }
            set
            {
                _WaitTime = value;
                RaisePropertyChanged("WaitTime");
            }
        }
        private int _SampleTime;
        public int SampleTime
        {
            get { return _SampleTime; }
            set
            {
                _SampleTime = value;
                RaisePropertyChanged("SampleTime");
            }
        }

        private CalibrationSensor _CalSens;
        public CalibrationSensor CalSens
        {
            get { return _CalSens; }
            set
            {
                _CalSens = value;
            }
        }
        private CalibrationSet _CalSet;
        public CalibrationSet CalSet
        {
            get { return _CalSet; }
            set { _CalSet = value; }
        }

        /// <summary>
        /// _CalPointO is the caller's table row and is written only by Apply; _CalPoint is the
        /// working copy that the measurement fills.
        /// </summary>
        private SensorCalibrationPoint _CalPointO;
        private SensorCalibrationPoint _CalPoint;
        public SensorCalibrationPoint CalPoint
        {
            get { return _CalPoint; }
            set { _CalPoint = value; }
        }

        #endregion

        #region Events

        /// <summary>
        /// RUN has no case in ReportCalPStat and would take the default branch, which leaves
        /// set.State unchanged.
        /// </summary>
        private enum CalStat
        {
            OK,
            NOK,
            RUNNING,
            SAMPLING,
            RUN
        }

        private delegate void delReportCalStat(CalibrationSet set, CalStat stat);
        /// <summary>
        /// Called from the task thread. BeginInvoke queues ReportCalPStat on the UI thread without
        /// waiting, so the polling loop does not block on the UI.
        /// </summary>
        private void ShowCalPRes(CalibrationSet set, CalStat stat)
        {
            _dispatcher.BeginInvoke(new delReportCalStat(ReportCalPStat), new object[] { set, stat });
        }

        /// <summary>
        /// The gate flags are plain fields with no change notification. InvalidateRequerySuggested
        /// at the end makes WPF run the Can* methods again and update the buttons.
        /// </summary>
        private void ReportCalPStat(CalibrationSet set, CalStat stat)
        {
            switch (stat)
            {
                case CalStat.RUNNING:
                    IsStartAble = false;
                    IsStopAble = true;
                    IsApplyAble = false;
                    set.State = CalibrationSet.eState.RUNNING;
                    break;
                case CalStat.SAMPLING:
                    IsStartAble = false;
                    IsStopAble = true;
                    IsApplyAble = false;
                    set.State = CalibrationSet.eState.SAMPLING;
                    break;
                case CalStat.OK:
                    IsStartAble = true;
                    IsStopAble = false;
                    IsApplyAble = true;
                    set.State = CalibrationSet.eState.OK;
                    break;
                case CalStat.NOK:
                    IsStartAble = true;
                    IsStopAble = false;
                    IsApplyAble = false;
                    set.State = CalibrationSet.eState.NOK;
                    break;
                default:
                    IsStartAble = true;
                    IsStopAble = false;
                    IsApplyAble = false;
                    break;
            }
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion

        /// <summary>
        /// Cancellation works by swapping this field. StopCalibTask replaces it with an
        /// already-cancelled token, the loop's next ThrowIfCancellationRequested throws, and
        /// afterwards a non-cancelled token is put back for the next run.
        /// </summary>
        private CancellationToken CalibCT = new CancellationTokenSource().Token;
        private Task CalibT;

        #region Commands

        private bool IsCloseAble = true;
        private RelayCommand _CloseCommand;
        public RelayCommand CloseCommand
        {
            get
            {
                if (_CloseCommand == null)
                    _CloseCommand = new RelayCommand(
                        Close,
                        CanClose);
                return _CloseCommand;
            }
        }

        private bool CanClose()
        {
            return IsCloseAble;
        }

        /// <summary>
        /// Stores the wait and sample times for the next dialog and stops a running measurement
        /// without copying anything into the table row.
        /// </summary>
        private void Close()
        {
            try
            {
                ProgramSettings.Instance.CalibWaitTime = _WaitTime;
                ProgramSettings.Instance.CalibSampleTime = _SampleTime;
                StopCalibTask();
            }
            catch (Exception exception)
            {
                ExceptionHandler.Handle(exception);
            }
        }

        private bool IsStartAble = true;
        private RelayCommand _StartCommand;
        public RelayCommand StartCommand
        {
            get
            {
                if (_StartCommand == null)
                    _StartCommand = new RelayCommand(
                        Start,
                        CanStart);
                return _StartCommand;
            }
        }

        private bool CanStart()
        {
            return IsStartAble;
        }

        private void Start()
        {
            try
            {
            StartCalibTask();
            }
            catch (Exception exception)
            {
                ExceptionHandler.Handle(exception);
            }
        }
        private bool IsStopAble = true;
        private RelayCommand _StopCommand;
        public RelayCommand StopCommand
        {
            get
            {
                if (_StopCommand == null)
                    _StopCommand = new RelayCommand(
                        Stop,
                        CanStop);
                return _StopCommand;
            }
        }

        private bool CanStop()
        {
            return IsStopAble;
        }

        /// <summary>
        /// Waits for the task to end, then sets the NOK state directly. The NOK status that
        /// CalibTask queued on cancellation runs afterwards with the same result.
        /// </summary>
        private void Stop()
        {
            try
            {
               StopCalibTask();
                ReportCalPStat(CalSet, CalStat.NOK);
                IsStartAble = true;
            }
            catch (Exception exception)
            {
                ExceptionHandler.Handle(exception);
            }
        }


        private bool IsApplyAble = true;
        private RelayCommand _ApplyCommand;
        public RelayCommand ApplyCommand
        {
            get
            {
                if (_ApplyCommand == null)
                    _ApplyCommand = new RelayCommand(
                        Apply,
                        CanApply);
                return _ApplyCommand;
            }
        }

        private bool CanApply()
        {
            return IsApplyAble;
        }

        /// <summary>
        /// Copies the measured counts, frost point and temperature into the caller's row. RelHum is
        /// not copied; the "RetCalib" handler recomputes it from Temp and FrostP. The finally block
        /// sends both messages even if copying or stopping throws. Before any run the gate is open,
        /// and Apply then copies back the values the working copy started with.
        /// </summary>
        private void Apply()
        {
            try
            {
                _CalPointO.CntM = _CalPoint.CntM;
                _CalPointO.CntR = _CalPoint.CntR;
                _CalPointO.CntS = _CalPoint.CntS;
                _CalPointO.FrostP = _CalPoint.FrostP;
                _CalPointO.Temp = _CalPoint.Temp;
                ProgramSettings.Instance.CalibWaitTime = _WaitTime;
                ProgramSettings.Instance.CalibSampleTime = _SampleTime;
                StopCalibTask();
            }
            catch (Exception exception)
            {
                ExceptionHandler.Handle(exception);
            }
            finally
            {
                App.Messenger.NotifyColleagues("RetCalib");
                App.Messenger.NotifyColleagues("CalibrationClose");
            }
        }
        #endregion
        #region Methods


        /// <summary>
        /// Reads the wait and sample times saved by an earlier Close or Apply. _CalPoint is built
        /// as a separate point from the caller's row, so a stopped run leaves the row as it was.
        /// </summary>
        public FaManualHumidityCalibrationVM(GalleVex.NorveMex sensor, SensorCalibrationPoint calibrationPoint)
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            _CalPointO = calibrationPoint;
            _CalPoint = new SensorCalibrationPoint(_CalPointO);
            _WaitTime = ProgramSettings.Instance.CalibWaitTime;
            _SampleTime = ProgramSettings.Instance.CalibSampleTime;
            _CalSet = new CalibrationSet();
            _CalSens = new CalibrationSensor(sensor);
        }
            /// <summary>
            /// Runs on a pool thread. Cancellation ends as NOK. Any other exception ends as NOK
            /// too and is shown on the UI thread.
            /// </summary>
            private void CalibTask()
        {
            try
            {
                Calibration();
                ShowCalPRes(CalSet, CalStat.OK);
            }
            catch (OperationCanceledException)
            {
                ShowCalPRes(CalSet, CalStat.NOK);
            }
            catch (Exception exception)
            {
                ShowCalPRes(CalSet, CalStat.NOK);
                _dispatcher.BeginInvoke(new Action<Exception>(ExceptionHandler.Handle), exception);
            }
        }

        /// <summary>
        /// Runs CalibTask on a thread-pool thread and keeps the Task so StopCalibTask can wait for
        /// it.
        /// </summary>
        private void StartCalibTask()
        {
            CalibT = Task.Factory.StartNew(CalibTask);
        }
        /// <summary>
        /// Acts only on a task that is still running. It blocks the calling UI thread until the
        /// loop sees the cancelled token, which can take up to one 500 ms sleep plus a sensor read.
        /// CalibTask catches the OperationCanceledException itself, so the task completes normally
        /// and Wait does not throw for the cancellation.
        /// </summary>
        private void StopCalibTask()
        {
                if (CalibT != null)
                {
                    if ((!CalibT.IsCompleted && !(CalibT.IsCanceled)))
                    {
                        CalibCT = new CancellationToken(true);

                        CalibT.Wait();
                        CalibCT = new CancellationToken(false);
                    }
                }
        }

        /// <summary>
        /// CalSet.Start begins the wait phase with the chosen times, and tim keeps the state seen
        /// on the previous pass. Each pass checks for cancellation, reads the sensor into the
        /// buffers and then advances the timer. GetCalibValues absorbs read errors, so a failing
        /// sensor does not end the loop early.
        /// </summary>
        private void Calibration()
        {
            CalSet.Start(_WaitTime, _SampleTime);
            CalibrationSet.TimState tim = CalSet.TimingState;
            ShowCalPRes(CalSet, CalStat.RUNNING);
            do
            {
                CalibCT.ThrowIfCancellationRequested();
                CalSens.GetCalibValues();
            

                // Detects the change from WAIT to SAMPLE. The buffers are cleared here, including
                // the reading just taken on this pass, so the averages cover only later
                // sample-phase readings.
                if ((tim == CalibrationSet.TimState.WAIT) &&
                    (CalSet.TimingState == CalibrationSet.TimState.SAMPLE))
                {
                    ShowCalPRes(CalSet, CalStat.SAMPLING);
                    CalSens.ResetCalibValues();
                }
                tim = CalSet.TimingState;
                // UpdateTime runs after tim is saved, so a phase change it makes is seen on the
                // next pass, after the 500 ms sleep.
                CalSet.UpdateTime();
                Thread.Sleep(500);
            }
            while (CalSet.TimingState != CalibrationSet.TimState.END);

            SetHumCalibData();

        }

        /// <summary>
        /// Runs on the task thread and fills only the working copy with the averaged counts and
        /// temperature from CalibrationSensor's buffers. FrostP keeps its entered value.
        /// </summary>
        private void SetHumCalibData()
        {
            _CalPoint.CntM = CalSens.AverageCntM;
            _CalPoint.CntR = CalSens.AverageCntR;
            _CalPoint.CntS = CalSens.AverageCntS;
            _CalPoint.Temp = CalSens.TempAverage;
        

        }
        #endregion
    }
}
