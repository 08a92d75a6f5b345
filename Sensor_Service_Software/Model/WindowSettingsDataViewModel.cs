/*
 * Exposes a WindowSettingsModel to bindings. Position, size and state each forward to Data and
 * raise PropertyChanged under their own name, and the constructor starts from the model's default
 * values.
 */
using MvvM_Helpers.ViewModel;
using MvvmFoundation.Wpf;
using Sensor_Service_Software.Sensor;
using System.Windows;

namespace Sensor_Service_Software.Model
{
    public class WindowSettingsDataViewModel : DataViewModel<WindowSettingsModel>
    {
        public WindowSettingsDataViewModel()
        {
            _Data = new WindowSettingsModel();
        }

        public double Top
        {
            get { return Data.Top; }
            set
            {
                Data.Top = value;
                RaisePropertyChanged("Top");
            }
        }
        public double Left
        {
            get { return Data.Left; }
            set
            {
                Data.Left = value;
                RaisePropertyChanged("Left");
            }
        }

        public double Height
        {
            get { return Data.Height; }
            set
            {
                Data.Height = value;
                RaisePropertyChanged("Height");
            }
        }

        public double Width
        {
            get { return Data.Width; }
            set
            {
                Data.Width = value;
                RaisePropertyChanged("Width");
            }
        }

        /// <summary>
        /// Setting State leaves Top, Left, Height and Width as they were, so the stored bounds do
        /// not change with the window state.
        /// </summary>
        public WindowState State
        {
            get { return Data.State; }
            set
            {
                Data.State = value;
                RaisePropertyChanged("State");
            }
        }

    }
}
