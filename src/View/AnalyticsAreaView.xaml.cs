/*
 * Code-behind for the analytics area control, which registers itself with ChartAreaViewModel once
 * its initialization event fires.
 */
using System;
using System.Windows.Controls;
using MCD200Report.ViewModel;

namespace MCD200Report.View
{
    /// <summary>
    /// Логика взаимодействия для AnalyticsAreaView.xaml
    /// </summary>
    public partial class AnalyticsAreaView : UserControl
    {
        public AnalyticsAreaView()
        {
            InitializeComponent();
        }

        private void FrameworkElement_OnInitialized(object sender, EventArgs e)
        {
            // Each newly initialized instance overwrites the previously stored reference.
            ChartAreaViewModel.AnalyticsAreaView = (AnalyticsAreaView)sender;
        }
    }
}
