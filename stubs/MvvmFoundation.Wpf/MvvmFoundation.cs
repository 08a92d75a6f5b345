// Stand-in for the MvvmFoundation.Wpf package (not served here): ObservableObject, RelayCommand,
// RelayCommand<T> and Messenger, with only the members this project calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace MvvmFoundation.Wpf
{
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute) : this(execute, null) { }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { if (_canExecute != null) CommandManager.RequerySuggested += value; }
            remove { if (_canExecute != null) CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public void Execute(object parameter) => _execute();
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Predicate<T> _canExecute;

        public RelayCommand(Action<T> execute) : this(execute, null) { }

        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { if (_canExecute != null) CommandManager.RequerySuggested += value; }
            remove { if (_canExecute != null) CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(Convert(parameter));

        public void Execute(object parameter) => _execute(Convert(parameter));

        private static T Convert(object parameter) => parameter == null ? default : (T)parameter;
    }

    /// <summary>
    /// Passes a message string to every callback registered for it, in registration order.
    /// </summary>
    public class Messenger
    {
        private readonly Dictionary<string, List<Delegate>> _callbacks = new Dictionary<string, List<Delegate>>();

        public void Register(string message, Delegate callback)
        {
            lock (_callbacks)
            {
                if (!_callbacks.TryGetValue(message, out var list))
                    _callbacks[message] = list = new List<Delegate>();
                list.Add(callback);
            }
        }

        public void NotifyColleagues(string message)
        {
            Delegate[] targets;
            lock (_callbacks)
            {
                if (!_callbacks.TryGetValue(message, out var list)) return;
                targets = list.ToArray();
            }
            foreach (var callback in targets)
                callback.DynamicInvoke();
        }
    }
}
