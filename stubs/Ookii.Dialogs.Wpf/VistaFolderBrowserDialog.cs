// Stand-in for the Ookii.Dialogs.Wpf package (not served here): VistaFolderBrowserDialog with only
// the members this project calls, handing on to Microsoft.Win32.OpenFolderDialog.
using Microsoft.Win32;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        /// <summary>
        /// The folder the dialog opens at; after OK, the folder chosen.
        /// </summary>
        public string SelectedPath { get; set; }

        /// <summary>
        /// This stand-in has no description text, so the dialog always keeps its own title.
        /// </summary>
        public bool UseDescriptionForTitle { get; set; }

        public bool? ShowDialog()
        {
            var dialog = new OpenFolderDialog();
            if (!string.IsNullOrEmpty(SelectedPath))
                dialog.InitialDirectory = SelectedPath;

            bool? result = dialog.ShowDialog();
            if (result == true)
                SelectedPath = dialog.FolderName;
            return result;
        }
    }
}
