/*
 * Holds one chart legend entry: its label, optional channel, line and symbol shapes, plus a shown
 * value and a visibility flag that notify bound views when they change.
 */
using System.Windows.Shapes;

namespace MCD200Report.ViewModel.Utils
{
    using Model;
    using Base;

    public class LegendItem : BaseViewModel
    {
        private string _value;
        private bool _visible;

        public object Item { get; set; }

        public string Label { get; set; }

        public ChannelSetting Channel { get; set; }

        /// <summary>
        /// Only Visible and Value raise change notices; later changes to the other properties are
        /// not announced to bound views.
        /// </summary>
        public bool Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                RaisePropertyChanged("Visible");
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertyChanged("Value");
            }
        }

        public Shape Line { get; set; }

        public Shape Symbol { get; set; }

        /// <summary>
        /// Leaves Visible false and every other property null.
        /// </summary>
        public LegendItem()
        {
        }

        /// <summary>
        /// Channel stays null with this constructor, so callers must allow for an entry with no
        /// channel.
        /// </summary>
        public LegendItem(string label, Line line)
        {
            Label = label;
            Line = line;
        }

        public LegendItem(string label, ChannelSetting channel, Line line)
        {
            Label = label;
            Line = line;
            Channel = channel;
        }
    }
}
