/*
 * Shows one labelled reading made of a name, a value and a unit, each a string dependency property
 * that the owner binds.
 */
using System.Windows;
using System.Windows.Controls;

namespace CsControlsLib
{
    /// <summary>
    /// Interaction logic for ValueDisplay.xaml
    /// </summary>
    public partial class ValueDisplay : UserControl
    {
        public static readonly DependencyProperty ValueNameProperty =
         DependencyProperty.Register("ValueName", typeof(string), typeof(ValueDisplay), new PropertyMetadata(null));

        /// <summary>
        /// The value is text, so the owner must format any number before binding it here.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
         DependencyProperty.Register("Value", typeof(string), typeof(ValueDisplay), new PropertyMetadata(null));

        /// <summary>
        /// Null by default; the control does not add a unit of its own.
        /// </summary>
        public static readonly DependencyProperty UnitProperty =
              DependencyProperty.Register("Unit", typeof(string), typeof(ValueDisplay), new PropertyMetadata(null));

        public ValueDisplay()
        {
            InitializeComponent();
        }

        public string ValueName
        {
            get { return (string)GetValue(ValueNameProperty); }
            set { SetValue(ValueNameProperty, value); }
        }
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

    }
}
