/*
 * Pairs an expander's open state with its panel width as a GridLength; the two-argument
 * constructor sets both at once.
 */
namespace MCD200Report.Model
{
    using System.Windows;

    public class ExpanderSettings
    {
        private bool _expanded;
        private GridLength _panelWidth;

        public ExpanderSettings()
        {
        }

        public ExpanderSettings(bool isExpanded, GridLength panelWidth)
        {
            this.IsExpanded = isExpanded;
            this.Width = panelWidth;
        }

        public bool IsExpanded { get; set; }

        public GridLength Width { get; set; }
    }
}
