// Stand-in for DevExpress WPF Grid (DevExpress.Xpf.Grid, DevExpress.Data): GridControl is a DataGrid
// that shows its GridColumns and raises CustomSummary (Start, Calculate per row, Finalize) for each
// of its total summary items whenever its rows change.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Data;

namespace DevExpress.Data
{
    public enum CustomSummaryProcess { Start, Calculate, Finalize }

    public delegate void CustomSummaryEventHandler(object sender, CustomSummaryEventArgs e);

    public class CustomSummaryEventArgs : EventArgs
    {
        public Xpf.Grid.GridSummaryItem Item { get; set; }
        public CustomSummaryProcess SummaryProcess { get; set; }
        public string FieldName => Item?.FieldName;
        public object FieldValue { get; set; }
        public object TotalValue { get; set; }
        /// <summary>The same value as TotalValue.</summary>
        public object CustomValue { get => TotalValue; set => TotalValue = value; }
        public bool Handled { get; set; }
    }
}

namespace DevExpress.Xpf.Grid
{
    public static class DataControlBase
    {
        /// <summary>
        /// Only stored: nothing in this stub reads it, while DevExpress uses it to let a grid be
        /// measured with infinite size.
        /// </summary>
        public static bool AllowInfiniteGridSize { get; set; }
    }

    public class GridColumn : DataGridTextColumn
    {
        private string _fieldName;
        public string FieldName
        {
            get => _fieldName;
            set { _fieldName = value; Binding = new Binding(value); }
        }
    }

    public class TableView : DependencyObject
    {
        public bool AllowEditing { get; set; } = true;
        /// <summary>
        /// Ignored by this stub, which draws no group panel; in DevExpress it shows or hides the
        /// panel for grouping by column.
        /// </summary>
        public bool ShowGroupPanel { get; set; }
        public bool AutoWidth { get; set; }
    }

    public class GridSummaryItem : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(GridSummaryItem), new PropertyMetadata(null));

        public string FieldName { get; set; }
        public object Tag { get; set; }
        /// <summary>The total computed by the last summary pass.</summary>
        public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    }

    public class GridControl : DataGrid
    {
        private TableView _view;

        public GridControl()
        {
            AutoGenerateColumns = false;
            CanUserAddRows = false;
            ((INotifyCollectionChanged)Items).CollectionChanged += (s, e) =>
            {
                // A row's changed value changes the totals too.
                foreach (var row in e.Action == NotifyCollectionChangedAction.Reset ? Items : (IEnumerable)e.NewItems ?? Array.Empty<object>())
                    if (row is System.ComponentModel.INotifyPropertyChanged notifying)
                        notifying.PropertyChanged += (r, p) => UpdateTotalSummary();
                UpdateTotalSummary();
            };
        }

        public event CustomSummaryEventHandler CustomSummary;

        public ObservableCollection<GridSummaryItem> TotalSummary { get; } = new ObservableCollection<GridSummaryItem>();

        public TableView View
        {
            get => _view;
            set
            {
                _view = value;
                IsReadOnly = !value.AllowEditing;
                if (value.AutoWidth) ColumnWidth = new DataGridLength(1, DataGridLengthUnitType.Star);
            }
        }

        /// <summary>Runs the custom summary of every total summary item over the current rows.</summary>
        private void UpdateTotalSummary()
        {
            // Every total item gets the Start, Calculate, Finalize pass here, whatever its kind;
            // DevExpress raises CustomSummary only for items whose summary type is Custom.
            foreach (GridSummaryItem item in TotalSummary)
            {
                var args = new CustomSummaryEventArgs { Item = item, SummaryProcess = CustomSummaryProcess.Start };
                CustomSummary?.Invoke(this, args);
                args.SummaryProcess = CustomSummaryProcess.Calculate;
                // An unbound column (its Binding names another property) gives the values of its FieldName.
                string path = (Columns.OfType<GridColumn>().FirstOrDefault(c => c.FieldName == item.FieldName)?.Binding as Binding)?.Path.Path ?? item.FieldName;
                foreach (object row in (IEnumerable)Items)
                {
                    args.FieldValue = row?.GetType().GetProperty(path ?? "")?.GetValue(row);
                    CustomSummary?.Invoke(this, args);
                }
                args.SummaryProcess = CustomSummaryProcess.Finalize;
                CustomSummary?.Invoke(this, args);
                item.Value = args.TotalValue;
            }
        }
    }
}
