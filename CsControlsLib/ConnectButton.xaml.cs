/*
 * Connect button whose command and connection status come from its owner through two dependency
 * properties. The code-behind only loads the markup, so all behaviour comes from what the owner
 * binds to these values.
 */
using CsControlsLib.Data;
using MvvmFoundation.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace CsControlsLib
{
    /// <summary>
    /// Interaction logic for ConnectButton.xaml
    /// </summary>
    public partial class ConnectButton : UserControl
    {
        /// <summary>
        /// Null until the owner binds or assigns a command.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
          DependencyProperty.Register("Command", typeof(RelayCommand), typeof(ConnectButton), new PropertyMetadata(null));

        /// <summary>
        /// Starts at the enum's zero value until a binding sets it.
        /// </summary>
        public static readonly DependencyProperty ConnectionStatusProperty =
         DependencyProperty.Register("ConnectionStatus", typeof(eConnectionStatus), typeof(ConnectButton), new PropertyMetadata(default(eConnectionStatus)));

        public ConnectButton()
        {
            InitializeComponent();
        }

        public RelayCommand Command
        {
            get { return (RelayCommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public eConnectionStatus ConnectionStatus
        {
            get { return (eConnectionStatus)GetValue(ConnectionStatusProperty); }
            set { SetValue(ConnectionStatusProperty, value); }
        }
    }
}
