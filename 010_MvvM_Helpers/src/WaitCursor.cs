using System;
using System.Windows;
using System.Windows.Input;

namespace MvvM_Helpers
{
    /// <summary>
    /// Shows the wait cursor until disposed, then restores the previous one. Does nothing where no
    /// WPF application runs.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private readonly Cursor _previous;
        private readonly bool _active;

        public WaitCursor()
        {
            _active = Application.Current != null;
            if (!_active) return;
            _previous = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            if (_active) Mouse.OverrideCursor = _previous;
        }
    }
}
