/*
 * Styles FlexGrid cells. A data cell whose text is non-empty, has no colon and does not parse as a
 * float gets a pale red background. Every cell gets a black border.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using C1.WPF.FlexGrid;

namespace MCD200Report.ViewModel.Utils
{
    public class HighlightErrorsCellFactory : CellFactory
    {
        public override FrameworkElement CreateCell(C1FlexGrid grid, CellType cellType, CellRange range)
        {
            var element = base.CreateCell(grid, cellType, range) as Border;
            if (cellType == CellType.Cell)
            {
                string input = grid[range.Row, range.Column] as string;
                float value;
                if (!string.IsNullOrEmpty(input) && !input.Contains(":") && !float.TryParse(input, out value))
                {
                    element.Background = new SolidColorBrush(Colors.PaleVioletRed);
                }
            }
            // The left and top edges are always drawn, but right and bottom only on the last
            // column and row, so neighbouring cells do not double the inner lines.
            element.BorderThickness = new Thickness(1, 1,
                range.Column == grid.Columns.Count - 1 ? 1 : 0, range.Row == grid.Rows.Count - 1 ? 1 : 0);
            element.BorderBrush = new SolidColorBrush(Colors.Black);
            return element;
        }
    }
}
