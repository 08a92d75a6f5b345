/*
 * Code-behind for a WPF user control that loads its XAML layout and holds an FaFilterGradeVM in a
 * Data dependency property used as the binding source.
 */
using CsControlsLib;
using Sensor_Service_Software.FA5xx.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Sensor_Service_Software.FA5xx.UserControls
{
    /// <summary>
    /// Interaction logic for FaFilterGradeUC.xaml
    /// </summary>
    public partial class FaFilterGradeUC : UserControl
    {
        #region Ctor
        public FaFilterGradeUC()
        {
            InitializeComponent();
        }
        #endregion
        #region DependencyProperty
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(FaFilterGradeVM), typeof(FaFilterGradeUC), new PropertyMetadata(null));
      
        public FaFilterGradeVM Data
        {
            get { return (FaFilterGradeVM)GetValue(DataProperty); }
            set
            {
                // Bindings write through SetValue rather than this setter, so the property wrapper
                // must stay a plain pass-through.
                SetValue(DataProperty, value);
            }
        }
        #endregion
        #region Private method
        #endregion
       
    }
}
