using System;
using System.Windows.Input;

namespace MvvM_Helpers
{
    /// <summary>
    /// Shows the wait cursor until disposed, then restores the previous one.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private readonly Cursor _previous;

        public WaitCursor()
        {
            _previous = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = _previous;
        }
    }
}
