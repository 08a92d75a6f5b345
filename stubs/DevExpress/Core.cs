// Stand-in for DevExpress WPF (DevExpress.Xpf.Core, DevExpress.Mvvm): plain WPF types with only the
// members this project calls. ThemedWindow is a Window; Theme and ThemeManager hold the theme name;
// the splash screen is a plain window that closes when the first other window has loaded, or once
// the application's startup has run.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/core", "DevExpress.Xpf.Core")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]

namespace DevExpress.Xpf.Core
{
    public class ThemedWindow : Window { }

    public class Theme
    {
        public Theme(string name) { Name = name; }
        public string Name { get; }
        public override string ToString() => Name;
    }

    public static class ThemeManager
    {
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.RegisterAttached("Theme", typeof(Theme), typeof(ThemeManager), new PropertyMetadata(null));

        /// <summary>The theme name the whole application uses.</summary>
        public static string ApplicationThemeName { get; set; }

        public static void SetTheme(DependencyObject element, Theme theme) => element.SetValue(ThemeProperty, theme);
    }

    public static class ThemedMessageBox
    {
        public static MessageBoxResult Show(string caption, string text, MessageBoxButton button, MessageBoxImage icon)
            => MessageBox.Show(text, caption, button, icon);
    }

    public class SplashScreenManager
    {
        private readonly Mvvm.DXSplashScreenViewModel _viewModel;
        private Window _window;

        private SplashScreenManager(Mvvm.DXSplashScreenViewModel viewModel) { _viewModel = viewModel; }

        public static SplashScreenManager CreateFluent(Mvvm.DXSplashScreenViewModel viewModel) => new SplashScreenManager(viewModel);

        /// <summary>
        /// Shows the splash window; it closes as soon as another window has loaded, or once the
        /// application's startup (its dispatcher's first operation) has run.
        /// </summary>
        public void ShowOnStartup()
        {
            var status = new TextBlock { Margin = new Thickness(10) };
            status.SetBinding(TextBlock.TextProperty, nameof(Mvvm.DXSplashScreenViewModel.Status));
            var panel = new StackPanel();
            panel.Children.Add(new Image { Source = new BitmapImage(_viewModel.Logo), Height = 100 });
            panel.Children.Add(new TextBlock { Text = _viewModel.Title, FontSize = 20, Margin = new Thickness(10) });
            panel.Children.Add(status);
            panel.Children.Add(new TextBlock { Text = _viewModel.Copyright, Margin = new Thickness(10) });
            if (_viewModel.IsIndeterminate)
                panel.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 6, Margin = new Thickness(10) });
            _window = new Window
            {
                Content = panel, DataContext = _viewModel, WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false, Topmost = true
            };
            // The splash must not become the application's main window; the next window takes that place.
            if (Application.Current?.MainWindow == _window)
                Application.Current.MainWindow = null;
            EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent, new RoutedEventHandler(OtherWindowLoaded));
            _window.Show();
            DispatcherHooks hooks = Application.Current.Dispatcher.Hooks;
            DispatcherOperation startup = null;
            hooks.OperationStarted += (s, e) => startup ??= e.Operation;
            hooks.OperationCompleted += (s, e) => { if (e.Operation == startup) Close(); };
        }

        private void OtherWindowLoaded(object sender, RoutedEventArgs e)
        {
            if (!ReferenceEquals(sender, _window))
                Close();
        }

        private void Close()
        {
            _window?.Close();
            _window = null;
        }
    }
}

namespace DevExpress.Mvvm
{
    public class DXSplashScreenViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        private string _status;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public Uri Logo { get; set; }
        public string Title { get; set; }
        public string Copyright { get; set; }
        public bool IsIndeterminate { get; set; }
        public string Status
        {
            get => _status;
            set { _status = value; PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Status))); }
        }
    }
}

