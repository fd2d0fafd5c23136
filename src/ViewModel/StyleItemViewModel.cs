/*
 * Wraps one line style for a style choice list. The parameterless constructor builds a solid style
 * with dash array 5, 0, and Dashes exposes the dash array of whatever LineStyle currently holds.
 */
using System.Windows.Media;
using GalaSoft.MvvmLight;
using MCD200Report.Model;

namespace MCD200Report.ViewModel
{
    public class StyleItemViewModel : ViewModelBase
    {
        #region Ctor

        public StyleItemViewModel()
        {
            LineStyle = new LineStyle { StrokeDashArray = new DoubleCollection {5, 0}, StrokeDashStyle = TypeDashStyle.Solid};
        }

        public StyleItemViewModel(DoubleCollection collection, TypeDashStyle style)
        {
            LineStyle = new LineStyle {StrokeDashArray = collection, StrokeDashStyle = style};
        }

        #endregion

        #region Properties

        /// <summary>
        /// Replacing the style raises no change notification.
        /// </summary>
        public LineStyle LineStyle { get; set; }

        public DoubleCollection Dashes
        {
            get { return LineStyle.StrokeDashArray; }
        }

        #endregion
    }
}
