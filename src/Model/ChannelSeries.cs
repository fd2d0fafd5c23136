/*
 * Describes how a channel's line is drawn: its color, its width and its dash style.
 */
namespace MCD200Report.Model
{
    using System;
    using System.Windows;
    using System.Windows.Media;

    using Color = System.Windows.Media.Color;

    public class ChannelSeries
    {
        /// <summary>
        /// Builds the default solid style with dash array {5, 0} on the application's dispatcher
        /// and waits for it, so a WPF Application.Current must exist.
        /// </summary>
        public ChannelSeries()
        {
            Application.Current.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    LineStyle = new LineStyle
                                    {
                                        StrokeDashArray = new DoubleCollection { 5, 0 },
                                        StrokeDashStyle = TypeDashStyle.Solid
                                    };
                })).Wait();
        }

        public Color Color { get; set; }

        public Int32 LineWidth { get; set; }

        public LineStyle LineStyle { get; set; }

        public void SetColor(Color color)
        {
            Color = color;
        }

        /// <summary>
        /// Copies the color and width and clones the line style; the initializer replaces the style
        /// that the constructor just created.
        /// </summary>
        public object Clone()
        {
            return new ChannelSeries
                       {
                           Color = this.Color,
                           LineWidth = this.LineWidth,
                           LineStyle = (LineStyle)this.LineStyle.Clone()
                       };
        }
    }
}
