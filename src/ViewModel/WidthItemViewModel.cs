/*
 * Holds a single integer width, set through the constructor or the property, without change
 * notification.
 */
using GalaSoft.MvvmLight;

namespace MCD200Report.ViewModel
{
    public class WidthItemViewModel : ViewModelBase
    {
        public WidthItemViewModel()
        {
        }

        public WidthItemViewModel(int width)
        {
            Width = width;
        }

        public int Width { get; set; }
    }
}
