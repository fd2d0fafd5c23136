/*
 * Holds the dash pattern and the dash style of a series line.
 */
namespace MCD200Report.Model
{
    using System.Windows.Media;

    public class LineStyle
    {
        public DoubleCollection StrokeDashArray { get; set; }

        public TypeDashStyle StrokeDashStyle { get; set; }

        /// <summary>
        /// Two styles count as equal when their dash style matches; the dash arrays are not
        /// compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            LineStyle style = obj as LineStyle;
            if (style == null)
            {
                return false;
            }
            return this.StrokeDashStyle == style.StrokeDashStyle;
        }

        /// <summary>
        /// The clone shares the same DoubleCollection, so editing its entries affects both objects.
        /// </summary>
        public object Clone()
        {
            return new LineStyle
                       {
                           StrokeDashArray = this.StrokeDashArray,
                           StrokeDashStyle = this.StrokeDashStyle
                       };
        }

    }
}
