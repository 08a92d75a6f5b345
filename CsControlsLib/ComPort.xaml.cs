/*
 * Keeps an observable list of the serial port names found on the machine for the control's view,
 * filling it when the control is built and again each time the update command runs. The port the
 * user picks is held in a dependency property so a parent can bind to it. The command is created
 * on first access, and its can-execute check returns a flag that starts true.
 */
using MvvmFoundation.Wpf;
using MvvM_Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Collections.ObjectModel;
using System.IO.Ports;

namespace CsControlsLib
{
    /// <summary>
    /// Interaction logic for ComPort.xaml
    /// </summary>
    public partial class ComPort : UserControl
    {
        public ObservableCollection<string> PortNames { get; set; } = new ObservableCollection<string>();
        bool IsUpdatePortListAble = true;
        RelayCommand _UpdatePortListCommand;

        public ComPort()
        {
            InitializeComponent();
            // Filling the list during construction means ports are listed before any refresh is
            // requested.
            UpdatePortList();
        }

        public static readonly DependencyProperty SelectedPortNameProperty =
          DependencyProperty.Register("SelectedPortName", typeof(string), typeof(ComPort), new PropertyMetadata(null));

        public string SelectedPortName
        {
            get { return (string)GetValue(SelectedPortNameProperty); }
            set { SetValue(SelectedPortNameProperty, value); }
        }

        public RelayCommand UpdatePortListCommand
        {
            get
            {
                if (_UpdatePortListCommand == null)
                {
                    // Built once and cached, so every read of the property returns the same
                    // command object.
                    _UpdatePortListCommand = new RelayCommand(() => UpdatePortList(),
                    () => CanUpdatePortList());
                }
                return _UpdatePortListCommand;
            }
        }

        private bool CanUpdatePortList()
        {
            return IsUpdatePortListAble;
        }

        private void UpdatePortList()
        {
            // The wait cursor lasts only while ports are enumerated and copied, since it is
            // disposed at the end of the using block.
            using (new WaitCursor())
            {

                // Clearing rather than merging drops ports that have gone away; if no ports are
                // found the list ends up empty.
                PortNames.Clear();
                foreach (var S in SerialPort.GetPortNames().ToList())
                {
                    PortNames.Add(S);
                };
            }
        }
    }
}
