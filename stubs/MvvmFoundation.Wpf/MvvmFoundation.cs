// Stand-in for the MvvmFoundation.Wpf package (not served here): ObservableObject, RelayCommand,
// RelayCommand<T> and Messenger, with only the members this project calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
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

        /// <summary>
        /// No null check on execute here, unlike MVVM Foundation, which throws
        /// ArgumentNullException; a null action fails only when Execute runs.
        /// </summary>
        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute;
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

        /// <summary>
        /// As in the non-generic command, a null execute is accepted here and fails only in
        /// Execute, where MVVM Foundation's constructor throws ArgumentNullException.
        /// </summary>
        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            _execute = execute;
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
    /// Passes a message string to every callback registered for it, in registration order. Like the
    /// original, it holds the callback's target weakly: a collected target is no longer called.
    /// </summary>
    public class Messenger
    {
        private readonly Dictionary<string, List<(WeakReference Target, MethodInfo Method, Delegate Static)>> _callbacks =
            new Dictionary<string, List<(WeakReference, MethodInfo, Delegate)>>();

        public void Register(string message, Delegate callback)
        {
            lock (_callbacks)
            {
                if (!_callbacks.TryGetValue(message, out var list))
                    _callbacks[message] = list = new List<(WeakReference, MethodInfo, Delegate)>();
                list.Add(callback.Target == null ? (null, null, callback) : (new WeakReference(callback.Target), callback.Method, null));
            }
        }

        public void NotifyColleagues(string message)
        {
            List<(WeakReference Target, MethodInfo Method, Delegate Static)> targets;
            lock (_callbacks)
            {
                if (!_callbacks.TryGetValue(message, out var list)) return;
                list.RemoveAll(c => c.Target != null && !c.Target.IsAlive);
                targets = new List<(WeakReference, MethodInfo, Delegate)>(list);
            }
            foreach (var callback in targets)
            {
                object target = callback.Target?.Target;
                if (callback.Static != null)
                    callback.Static.DynamicInvoke();
                else if (target != null)
                    callback.Method.Invoke(target, null);
            }
        }
    }
}
