using System;
using System.Windows;
using DevExpress.Xpf.Core;

namespace Utilities
{
    /// <summary>
    /// Shows an error to the user: Handle in a plain message box, HandleThemed in the themed one.
    /// </summary>
    public static class ExceptionHandler
    {
        public static void Handle(Exception exception)
        {
            MessageBox.Show(exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void HandleThemed(Exception exception)
        {
            ThemedMessageBox.Show("Error", exception.Message, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
