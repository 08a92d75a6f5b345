/*
 * Runs a firmware update for one connected sensor. The constructor derives the CPU type from the
 * factory code signature, builds matching upload settings, and picks a FirmwareUpload variant; for
 * L451 the choice also depends on whether Ethernet is enabled. It then reads the selected update
 * file and subscribes to the uploader's progress, result and exception events. StartCommand runs
 * the upload on a separate Task, and the event handlers update the bound properties. Result and
 * exception handling is marshalled onto the dispatcher captured at construction, and three flags
 * feed the commands' CanExecute checks.
 */
using System;
using System.IO;
using System.Windows.Input;
using System.Threading.Tasks;
using MvvmFoundation.Wpf;
using Firmware;
using SensorData;
using ModbusLib;
using System.Windows;
using Sensor_Service_Software.Settings;
using System.Windows.Controls;
using Sensor_Service_Software.Model;

namespace Sensor_Service_Software.ViewModel
{
    public class SensorUpdateVM : ObservableObject
    {
        /// <summary>
        /// Captured from the constructing thread so that UpdateResult and UpdateException run there
        /// instead of on the thread raising the uploader events.
        /// </summary>
        private System.Windows.Threading.Dispatcher _dispatcher;
        /// <summary>
        /// Assigned once in the constructor; if no CPU branch matches it stays null and the
        /// constructor throws, so every built instance has one.
        /// </summary>
        FirmwareUpload SensUp;
        public SettingsDataViewModel Settings { get; set; }
        public FactoryDataVM SensorFactoryData { get; set; } = new FactoryDataVM();
        CsModbus _sensor;
        bool _IsUpdateStarted = false;
        int _Progress;
        string _Sector;
        string _DataByte;
        /// <summary>
        /// Starts at INIT; Start resets it to INIT and UpdateResult moves it to OK or NOK.
        /// </summary>
        eUpdateState _UpdateState = eUpdateState.INIT;
        string _UpFileSwV;
        string _UpFileType;
        string _SwInfo;
        /// <summary>
        /// Shown until the first flash-erase or bootloader event replaces it.
        /// </summary>
        string _ProgressMessage = "Preparing";

        public SensorUpdateVM(CsModbus reference, SettingsDataViewModel settings, FactoryData factoryData)
        {
            Settings = settings;
            _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            _sensor = reference;
            SensorFactoryData.Set(factoryData);
            // Stores the readable type name that OnFileOpened later compares against the update
            // file's type.
            SensorFactoryData.Data.Type = SensorType.GetTypeName(SensorFactoryData.CodeSignature);

            // Create SensUp
            FirmwareUploadSettings UploadSettings = GetUploadSettings(SensorType.GetCpuType(SensorFactoryData.CodeSignature));
            // Each branch calls GetCpuType again on the same signature, so the branches test one
            // CPU type in turn.
            if (SensorType.GetCpuType(SensorFactoryData.CodeSignature) == eCpuType.L451)
            {
                // L451 Sensoren KÖNNEN sowohl per Serial als auch per Ethernet geflasht werden.
                if (_sensor.Interface.IsEthernetEnabled)
                {
                    SensUp = new FirmwareUploadEthernet(_sensor, UploadSettings);
                }
                else
                {
                    SensUp = new FirmwareUploadSerial(_sensor, _sensor.SerialPort, UploadSettings);
                }

            }
            else if (SensorType.GetCpuType(SensorFactoryData.CodeSignature) == eCpuType.STM32L151)
            {
                SensUp = new FirmwareUploadSerialL151(_sensor, _sensor.SerialPort, UploadSettings);
            }
            else if (SensorType.GetCpuType(SensorFactoryData.CodeSignature) == eCpuType.STM32L431)
            {
                SensUp = new FirmwareUploadSerial(_sensor, _sensor.SerialPort, UploadSettings);
            }

            // An unmatched CPU type leaves SensUp null, so no view model can be built for that
            // sensor.
            if (SensUp == null)
            {
                throw new Exception("The sensor " + SensorType.GetType(SensorFactoryData.CodeSignature).ToString() + " is not supported");
            }
            // Runs before the event subscriptions, so a file already selected in the settings
            // fills UpFileSwV and UpFileType and can enable Start at once.
            OnFileOpened();
            SensUp.ReportUploadProgress += new FirmwareUpload.ReportUpProgress(ShowUpdateProgress);
            SensUp.ReportUpdateSectorPos += new FirmwareUpload.ReportSectorPos(UpdateSectorPos);
            SensUp.ReportUpdateDataBytePos += new FirmwareUpload.ReportDataBytePos(UpdateDataBytePos);
            SensUp.ReportUploadResult += new FirmwareUpload.ReportUpResult(ReportUpdateResult);
            SensUp.ReportUpdateException += new FirmwareUpload.ReportException(ReportUpdateException);
            SensUp.ReportFlashEraseEvent += new FirmwareUpload.ReportFlashErase(SensUp_ReportFlashEraseEvent);
            SensUp.ReportEnterBootloaderEvent += new FirmwareUpload.ReportFlashErase(SensUp_ReportEnterBootloaderEvent);
        }

        public bool IsUpdateStarted
        {
            get { return _IsUpdateStarted; }
            set { _IsUpdateStarted = value; RaisePropertyChanged("IsUpdateStarted"); }
        }
        public int Progress
        {
            get { return _Progress; }
            private set { _Progress = value; RaisePropertyChanged("Progress"); }
        }
        public string Sector
        {
            get { return _Sector; }
            set { _Sector = value; RaisePropertyChanged("Sector"); }
        }
        public string DataByte
        {
            get { return _DataByte; }
            set { _DataByte = value; RaisePropertyChanged("DataByte"); }
        }
        public eUpdateState UpdateState
        {
            get { return _UpdateState; }
            set { _UpdateState = value; RaisePropertyChanged("UpdateState"); }
        }
        public string UpFileSwV
        {
            get { return _UpFileSwV; }
            set { _UpFileSwV = value; RaisePropertyChanged("UpFileSwV"); }
        }
        public string UpFileType
        {
            get { return _UpFileType; }
            set { _UpFileType = value; RaisePropertyChanged("UpFileType"); }
        }
        public string SwInfo
        {
            get { return _SwInfo; }
            set { _SwInfo = value; RaisePropertyChanged("SwInfo"); }
        }
        public string ProgressMessage
        {
            get { return _ProgressMessage; }
            set { _ProgressMessage = value; RaisePropertyChanged("ProgressMessage"); }
        }
        /// <summary>
        /// These flags back the CanExecute checks of the three commands; Start stays disabled until
        /// OnFileOpened finds a matching file.
        /// </summary>
        bool IsStartAble = false;
        bool IsClosable = true;
        bool IsOnFileOpenedAble = true;

        /// <summary>
        /// The uploader passes the progress value through unchanged.
        /// </summary>
        private void ShowUpdateProgress(int prog)
        {
            Progress = prog;
            // Bug in DevEx: IsVisible binding is not refreshed when command CanExecute state changes
            // workaround https://documentation.devexpress.com/WPF/113752/common-features/commands
            CommandManager.InvalidateRequerySuggested();
        }
        /// <summary>
        /// Formats the position as hexadecimal with at least four digits: 10 gives "000A" and 4096
        /// gives "1000", while larger values simply get more digits.
        /// </summary>
        private void UpdateSectorPos(int pos)
        {
            Sector = pos.ToString("X4");
            CommandManager.InvalidateRequerySuggested();
        }
        private void UpdateDataBytePos(int pos)
        {
            DataByte = pos.ToString("X4");
            CommandManager.InvalidateRequerySuggested();
        }
        /// <summary>
        /// Clears the busy flags right away on the calling thread. The state and message change is
        /// queued to the dispatcher without waiting for it.
        /// </summary>
        private void ReportUpdateResult(bool res)
        {
            SetBusyStat(false);
            _dispatcher.BeginInvoke(new delReportConRes(UpdateResult), res);
        }
        /// <summary>
        /// res true sets OK and false sets NOK, and the message reads "Update finished" in both
        /// cases.
        /// </summary>
        private void UpdateResult(bool res)
        {
            ProgressMessage = "Update finished";
            if (res) UpdateState = eUpdateState.OK;
            else UpdateState = eUpdateState.NOK;
            CommandManager.InvalidateRequerySuggested();
        }
        /// <summary>
        /// Frees the Start and Close commands before the message box is queued, so the user can
        /// retry or leave after a failed upload.
        /// </summary>
        private void ReportUpdateException(Exception ex)
        {
            SetBusyStat(false);
            _dispatcher.BeginInvoke(new delReportUpEx(UpdateException), ex);
        }
        private void UpdateException(Exception ex)
        {
            System.Windows.MessageBox.Show(ex.Message);
        }
        /// <summary>
        /// true means the uploader entered the erase phase, and false means it moved on to
        /// programming.
        /// </summary>
        private void SensUp_ReportFlashEraseEvent(bool state)
        {
            if (state)
                ProgressMessage = "Erasing flash";
            else
                ProgressMessage = "Programming flash";
        }
        /// <summary>
        /// Clears the message when the bootloader phase ends with false.
        /// </summary>
        private void SensUp_ReportEnterBootloaderEvent(bool state)
        {
            if (state)
                ProgressMessage = "Enter Bootloader";
            else
                ProgressMessage = String.Empty;
        }
        private delegate void delReportConRes(bool res);
        private delegate void delReportUpEx(Exception e);

        /// <summary>
        /// With stat true, Start and Close are disabled and IsUpdateStarted is raised for the view;
        /// false restores all three.
        /// </summary>
        private void SetBusyStat(bool stat)
        {
            IsClosable = !stat;
            IsStartAble = !stat;
            IsUpdateStarted = stat;
        }
        /// <summary>
        /// Returns a new object on each call, and the local variable hides the Settings property. A
        /// CPU type that matches no branch gets the defaults of a freshly built
        /// FirmwareUploadSettings.
        /// </summary>
        private FirmwareUploadSettings GetUploadSettings(eCpuType type)
        {
            FirmwareUploadSettings Settings = new FirmwareUploadSettings();
            if (type == eCpuType.L451)
            {
                Settings.Baudrate = 115200;
                Settings.WordOrder = eMbWordOrder.ABCD;
                Settings.Pagesize = 2048;
                Settings.StartPage = 4;
                // 64 * 1024 = 65536.
                Settings.ExternalFlashBlocksize = 64 * 1024;
                // OnFileOpened also passes HeaderOffset to ProgramFile.Read, so this value decides
                // where the file header is parsed for this CPU.
                Settings.HeaderOffset = 312;
            }
            else if (type == eCpuType.STM32L151)
            {
                Settings.Baudrate = 0;
                Settings.WordOrder = eMbWordOrder.ABCD;
                Settings.Pagesize = 0;
                Settings.StartPage = 0;
                Settings.ExternalFlashBlocksize = 0;
                Settings.HeaderOffset = 252;
            }
            else if (type == eCpuType.STM32L431)
            {
                Settings.Baudrate = 115200;
                Settings.WordOrder = eMbWordOrder.ABCD;
                Settings.Pagesize = 2048;
                Settings.StartPage = 32;
                Settings.ExternalFlashBlocksize = 64 * 1024;
                Settings.HeaderOffset = 128;
            }
            return Settings;
        }

        RelayCommand _StartCommand;
        RelayCommand _CloseCommand;
        RelayCommand _OnFileOpenedCommand;

        /// <summary>
        /// Gets the StartCommand.
        /// </summary>
        public RelayCommand StartCommand
        {
            get
            {
                // Built lazily on first access and then reused, so bindings always see the same
                // command instance.
                if (_StartCommand == null)
                    _StartCommand = new RelayCommand(() => this.Start(), () => this.CanStart());

                return _StartCommand;
            }
        }
        bool CanStart()
        {
            return IsStartAble;
        }
        /// <summary>
        /// Resets the shown state, then marks the view model busy before the task starts. This
        /// keeps a second Start from running while the upload is under way.
        /// </summary>
        private void Start()
        {
            UpdateState = eUpdateState.INIT;
            Sector = "";
            DataByte = "";
            Progress = 0;
            SetBusyStat(true);
            // The task is neither awaited nor kept; completion and failure reach the view model
            // only through the uploader's events.
            var newTask = new Task(() => SensUp.Upload(Settings.SelectedUpdateFileName, 0, 0));
            newTask.Start();
        }

        /// <summary>
        /// Gets the CloseCommand.
        /// </summary>
        public RelayCommand CloseCommand
        {
            get
            {
                if (_CloseCommand == null)
                    _CloseCommand = new RelayCommand(() => this.Close(), () => this.CanClose());

                return _CloseCommand;
            }
        }
        bool CanClose()
        {
            return IsClosable;
        }
        /// <summary>
        /// Saves the program settings before notifying listeners with "ReturnUpdate".
        /// </summary>
        private void Close()
        {
            ProgramSettings.Instance.Save();
            App.Messenger.NotifyColleagues("ReturnUpdate");
        }

        /// <summary>
        /// Gets the OnFileOpenedCommand.
        /// </summary>
        public RelayCommand OnFileOpenedCommand
        {
            // Lazily created like the other commands, using method groups instead of lambdas.
            get { return _OnFileOpenedCommand ?? (_OnFileOpenedCommand = new RelayCommand(OnFileOpened, CanOnFileOpened)); }
        }
        bool CanOnFileOpened()
        {
            return IsOnFileOpenedAble;
        }
        /// <summary>
        /// An empty or null file name does nothing and leaves IsStartAble as it was. A missing file
        /// raises FileNotFoundException, which the catch below hands to the shared exception
        /// handler.
        /// </summary>
        private void OnFileOpened()
        {
            try
            {
                if (!string.IsNullOrEmpty(Settings.SelectedUpdateFileName))
                {
                    if (File.Exists(Settings.SelectedUpdateFileName))
                    {
                        ProgramFile ProgFile = new ProgramFile();
                        // The header is read with the offset for this sensor's CPU type, not the
                        // offset implied by the file's own type.
                        ProgFile.Read(Settings.SelectedUpdateFileName, GetUploadSettings(SensorType.GetCpuType(SensorFactoryData.CodeSignature)).HeaderOffset);
                        UpFileSwV = FirmwareUpload.Codeversion2String(ProgFile.Header.CodeVersion);
                        UpFileType = SensorType.GetTypeName(ProgFile.Header.CodeSignature);
                        // Start is enabled only when the file's type name matches the sensor's; a
                        // file for another sensor type disables it again.
                        if (_UpFileType == SensorFactoryData.Type)
                        {
                            IsStartAble = true;
                        }
                        else
                        {
                            IsStartAble = false;
                        }

                    }
                    else
                    {
                        throw new FileNotFoundException(Settings.SelectedUpdateFileName);
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.ExceptionHandler.Handle(ex);
            }

        }


        /// <summary>
        /// The uploader does not report a result until an upload ends, so INIT covers both before
        /// and during an upload.
        /// </summary>
        public enum eUpdateState
        {
            INIT,
            OK,
            NOK
        }
    }
}
