// Stand-in for ComponentOne's FlexGrid (not served): a plain control that keeps its items source and
// reads its columns, rows and cell values from it; nothing is drawn beyond the base Control.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.componentone.com/winfx/2006/xaml", "C1.WPF.FlexGrid")]

namespace C1.WPF.FlexGrid
{
    public enum CellType { Cell, ColumnHeader }

    public class Column
    {
        public string Name { get; set; }
        public GridLength Width { get; set; }
        public object Header { get; set; }
    }

    public class CellRange
    {
        public CellRange(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public int Row { get; private set; }
        public int Column { get; private set; }
    }

    /// <summary>Makes the element of one cell: a border holding the cell's text.</summary>
    public class CellFactory
    {
        public virtual FrameworkElement CreateCell(C1FlexGrid grid, CellType cellType, CellRange range)
        {
            return new Border { Child = new TextBlock { Text = System.Convert.ToString(grid[range.Row, range.Column]) } };
        }
    }

    public class C1FlexGrid : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(C1FlexGrid), new PropertyMetadata((d, e) => ((C1FlexGrid)d).Read()));

        private PropertyDescriptorCollection _properties = PropertyDescriptorCollection.Empty;

        public C1FlexGrid()
        {
            Columns = new List<Column>();
            Rows = new List<object>();
        }

        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public CellFactory CellFactory { get; set; }
        public List<Column> Columns { get; private set; }
        public List<object> Rows { get; private set; }

        public object this[int row, int column]
        {
            get { return _properties[column].GetValue(Rows[row]); }
        }

        private void Read()
        {
            Rows = ItemsSource == null ? new List<object>() : ItemsSource.Cast<object>().ToList();
            var typed = ItemsSource as ITypedList;
            _properties = typed != null ? typed.GetItemProperties(null)
                : Rows.Count > 0 ? TypeDescriptor.GetProperties(Rows[0]) : PropertyDescriptorCollection.Empty;
            Columns = _properties.Cast<PropertyDescriptor>()
                .Select(p => new Column { Name = p.Name, Header = p.DisplayName, Width = GridLength.Auto }).ToList();
        }
    }
}
