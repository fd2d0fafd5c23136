/*
 * Builds a horizontal line template from x 2 to x 202 at y 0, with flat caps, stretched to fill
 * its container.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MCD200Report.ViewModel.Utils
{
	public static class LineExtension
	{
		/// <summary>
		/// The receiver is never read; each call returns a new Line.
		/// </summary>
		public static Line Build( this Line line )
		{
			return new Line(  )
					   {
						   StrokeDashCap = PenLineCap.Flat,
						   StrokeEndLineCap = PenLineCap.Flat,
						   StrokeLineJoin = PenLineJoin.Miter,
						   StrokeStartLineCap = PenLineCap.Flat,
						   X1 = 2d,
						   X2 = 202d,
						   Y1 = 0d,
						   Y2 = 0d,
						   Stretch = Stretch.Fill,
						   FlowDirection = FlowDirection.LeftToRight,
						   Visibility = Visibility.Visible
					   };
		}
	}
}
