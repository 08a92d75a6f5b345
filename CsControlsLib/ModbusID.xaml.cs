/*
 * Control for choosing a Modbus device identifier, exposed as a byte property along with a
 * visibility flag, both bindable by the owner.
 */
using System.Windows;
using System.Windows.Controls;

namespace CsControlsLib
{
    /// <summary>
    /// Interaction logic for ModbusID.xaml
    /// </summary>
    public partial class ModbusID : UserControl
    {
        public ModbusID()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A byte restricts the identifier to 0 to 255. The default is cast so its type matches the
        /// registration.
        /// </summary>
        public static readonly DependencyProperty SelectedModbusIdProperty =
          DependencyProperty.Register("SelectedModbusId", typeof(byte), typeof(ModbusID), new PropertyMetadata((byte)0));

        public byte SelectedModbusId
        {
            get { return (byte)GetValue(SelectedModbusIdProperty); }
            set { SetValue(SelectedModbusIdProperty, value); }
        }

        /// <summary>
        /// Its own property, separate from UIElement's read-only IsVisible, so it acts only through
        /// bindings.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty =
          DependencyProperty.Register("IsVisible", typeof(bool), typeof(ModbusID), new PropertyMetadata(false));

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }
    }
}
