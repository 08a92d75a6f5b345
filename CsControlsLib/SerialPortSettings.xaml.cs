/*
 * Control that shows serial port settings from a view model supplied by the owner. Two flags are
 * exposed as well: one for the whole control and one for the data bits part. All three values are
 * dependency properties that only pass through to the markup.
 */
using CsControlsLib.ViewModel;
using MvvM_Helpers;
using System.Windows;
using System.Windows.Controls;

namespace CsControlsLib
{
    /// <summary>
    /// Interaction logic for SerialPortSettings.xaml
    /// </summary>
    public partial class SerialPortSettings : UserControl
    {
        /// <summary>
        /// Its own property, separate from UIElement's read-only IsVisible; it works only through
        /// bindings.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty =
         DependencyProperty.Register("IsVisible", typeof(bool), typeof(SerialPortSettings), new PropertyMetadata(false));

        /// <summary>
        /// Null until set, so the markup has no settings to show until the owner provides the view
        /// model.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty =
        DependencyProperty.Register("Settings", typeof(SerialPortSettingsViewModel), typeof(SerialPortSettings), new PropertyMetadata(null));

        /// <summary>
        /// Starts false, so the data bits part is hidden unless the owner turns it on.
        /// </summary>
        public static readonly DependencyProperty IsDatabitsVisibleProperty =
        DependencyProperty.Register("IsDatabitsVisible", typeof(bool), typeof(SerialPortSettings), new PropertyMetadata(false));


        public SerialPortSettings()
        {
            InitializeComponent();
        }

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        public SerialPortSettingsViewModel Settings
        {
            get { return (SerialPortSettingsViewModel)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }

        public bool IsDatabitsVisible
        {
            get { return (bool)GetValue(IsDatabitsVisibleProperty); }
            set { SetValue(IsDatabitsVisibleProperty, value); }
        }

    }
}
