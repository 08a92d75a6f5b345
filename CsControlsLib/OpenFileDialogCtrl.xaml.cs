/*
 * Lets the user pick one file through the standard open-file dialog and stores its full path in a
 * bindable property. A title and a filter string are passed to the dialog when set. The dialog
 * opens in the folder of the previous selection if that folder still exists. After a confirmed
 * pick, the path is stored first and then OnFileOpened is raised.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace CsControlsLib
{
    /// <summary>
    /// Interaction logic for OpenFileDialogCtrl.xaml
    /// </summary>
    public partial class OpenFileDialogCtrl : UserControl
    {

        public static readonly DependencyProperty SelectedFileNameProperty =
          DependencyProperty.Register("SelectedFileName", typeof(string), typeof(OpenFileDialogCtrl), new PropertyMetadata(null));

        public static readonly DependencyProperty TitleProperty =
              DependencyProperty.Register("Title", typeof(string), typeof(OpenFileDialogCtrl), new PropertyMetadata(null));

        public static readonly DependencyProperty FilterProperty =
             DependencyProperty.Register("Filter", typeof(string), typeof(OpenFileDialogCtrl), new PropertyMetadata(null));

        public event EventHandler OnFileOpened;

        public OpenFileDialogCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gives subscribers this control as sender and empty args, so the routed event data is not
        /// passed on.
        /// </summary>
        private void UserControl_OnFileOpened(object sender, RoutedEventArgs e)
        {
            if (OnFileOpened != null)
                OnFileOpened(this, EventArgs.Empty);
        }

        public string SelectedFileName
        {
            get { return (string)GetValue(SelectedFileNameProperty); }
            set { SetValue(SelectedFileNameProperty, value); }
        }
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        public string Filter
        {
            get { return (string)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        private void ClickOpenFile(object sender, RoutedEventArgs e)
        {
            OpenFileDialog Dialog = new OpenFileDialog();
            // Empty means the dialog picks its own start folder unless the check below finds a
            // usable one.
            Dialog.InitialDirectory = "";
            // A null title or filter leaves the dialog's defaults in place.
            if (Title != null)
            {
                Dialog.Title = Title;
            }
            if (Filter != null)
            {
                Dialog.Filter = Filter;
            }
            // For example, a previous value of C:\data\log.csv gives C:\data, which is used only
            // if that folder exists. A root path yields a null folder, which fails the existence
            // check.
            if (!string.IsNullOrEmpty(SelectedFileName) && Directory.Exists(Path.GetDirectoryName(SelectedFileName)))
            {
                // The fallback to an empty string covers a null folder name, which leaves the
                // dialog's default start folder.
                Dialog.InitialDirectory = Path.GetDirectoryName(SelectedFileName) ?? string.Empty;
            }
            // Cancelling, or an empty file name, keeps the previous selection and raises no event.
            if (Dialog.ShowDialog().Value && !string.IsNullOrEmpty(Dialog.FileName))
            {
                SelectedFileName = Dialog.FileName;
                // Called after the property is set, so handlers see the new file name.
                UserControl_OnFileOpened(sender, e);
            }
        }
    }
}
