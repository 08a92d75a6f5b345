using MvvmFoundation.Wpf;

namespace MvvM_Helpers.ViewModel
{
    /// <summary>
    /// Bindable wrapper around one data object of type T.
    /// </summary>
    public class DataViewModel<T> : ObservableObject
    {
        protected T _Data;

        public DataViewModel() { }

        public DataViewModel(T data)
        {
            _Data = data;
        }

        /// <summary>Replaces the wrapped data, as Set does.</summary>
        public T Data
        {
            get { return _Data; }
            set { Set(value); }
        }

        /// <summary>Replaces the wrapped data and tells every binding that all properties changed.</summary>
        public void Set(T data)
        {
            _Data = data;
            RaisePropertyChanged(string.Empty);
        }

        public T Get()
        {
            return _Data;
        }
    }
}
