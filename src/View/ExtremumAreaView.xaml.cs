/*
 * Code-behind that loads its XAML and, when initialized, stores this view instance in the view
 * model so it can be reached there.
 */
using System.Windows.Controls;
using MCD200Report.ViewModel;

namespace MCD200Report.View
{
    /// <summary>Interaction logic for ExtremumAreaView.xaml</summary>
    public partial class ExtremumAreaView
    {
        public ExtremumAreaView()
        {
            InitializeComponent();
        }
        private void FrameworkElement_OnInitialized(object sender, System.EventArgs e)
        {
            // Each new instance replaces the previously stored one.
            ChartAreaViewModel.ExtremumAreaView = (ExtremumAreaView)sender;
        }
    }
}
