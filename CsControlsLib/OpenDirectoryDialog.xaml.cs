/*
 * Lets the user pick a folder in a folder browser dialog and stores the result in a bindable
 * property. A caption and its width are also exposed for the markup to show. After a successful
 * pick, the path is written first and then the OnDirectoryOpened event is raised. Errors are shown
 * in a message box.
 */
using Ookii.Dialogs.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;

namespace CsControlsLib
{
    /// <summary>
    /// Interaction logic for OpenDirectoryDialog.xaml
    /// </summary>
    public partial class OpenDirectoryDialog : UserControl
    {

        public static readonly DependencyProperty SelectedDirectoryProperty =
          DependencyProperty.Register("SelectedDirectory", typeof(string), typeof(OpenDirectoryDialog), new PropertyMetadata(null));
        public static readonly DependencyProperty CaptionProperty =
              DependencyProperty.Register("Caption", typeof(string), typeof(OpenDirectoryDialog), new PropertyMetadata(null));
        /// <summary>
        /// An int with a default of 0; the value is only passed through to the markup.
        /// </summary>
        public static readonly DependencyProperty CaptionWidthProperty =
          DependencyProperty.Register("CaptionWidth", typeof(int), typeof(OpenDirectoryDialog), new PropertyMetadata(0));
        public event EventHandler OnDirectoryOpened;

        public OpenDirectoryDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised only after a confirmed pick; the routed arguments are dropped and handlers get
        /// empty event args.
        /// </summary>
        private void UserControl_OnDirectoryOpened(object sender, RoutedEventArgs e)
        {
            if (OnDirectoryOpened != null)
                OnDirectoryOpened(this, EventArgs.Empty);
        }

        public string SelectedDirectory
        {
            get { return (string)GetValue(SelectedDirectoryProperty); }
            set { SetValue(SelectedDirectoryProperty, value); }
        }
        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }
        public int CaptionWidth
        {
            get { return (int)GetValue(CaptionWidthProperty); }
            set { SetValue(CaptionWidthProperty, value); }
        }

        private void OpenDirectory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var Dialog = new VistaFolderBrowserDialog();
                Dialog.UseDescriptionForTitle = false;
                // Starts the dialog at the current folder only when one is set, so an empty value
                // leaves the dialog's own default.
                if (!String.IsNullOrEmpty(SelectedDirectory))
                {
                    Dialog.SelectedPath = SelectedDirectory;
                }
                // Cancelling, or confirming with an empty path, leaves SelectedDirectory as it was
                // and raises no event.
                if (Dialog.ShowDialog().Value && !string.IsNullOrEmpty(Dialog.SelectedPath))
                {
                    SelectedDirectory = Dialog.SelectedPath;
                    // Called after the property is set, so handlers read the new path.
                    UserControl_OnDirectoryOpened(sender, e);
                }
            }
            catch (Exception E)
            {
                // Any exception from creating or showing the dialog is shown to the user here and
                // does not leave the click handler.
                MessageBox.Show(E.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
