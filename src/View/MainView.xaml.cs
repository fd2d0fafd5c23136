using System;
using MCD200Report.ViewModel.Base;
using MCD200Report.ViewModel.Notification;
using MCD200Report.ViewModel.Utils;
using C1.WPF.C1Chart;
using MCD200Report.ViewModel;
using System.Windows;
using Xceed.Wpf.Toolkit;


namespace MCD200Report.View
{
    /// <summary>
    /// UserControl, обеспечивающий отображение панели графиков
    /// </summary>
    public partial class MainView
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public MainView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Возникает когда Indicator заргужен и его рендеринг может быть обновлен
        /// </summary>
        /// <param name="sender">Элемент вызвавший событие</param>
        /// <param name="e">Аргументы - пустой объект</param>
        private void BusyIndicator_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded and Initialized both call the same OnInitialized on the view model. The call
            // is bound at run time through dynamic, so a DataContext without that method throws
            // then, not at build time. DataContext can still be null when these events fire.
            if(DataContext != null)
                ((dynamic)DataContext).OnInitialized(sender, e);
        }

        /// <summary>
        /// Возникает когда Indicator инициализируется
        /// </summary>
        /// <param name="sender">Элемент вызвавший событие</param>
        /// <param name="e">Аргументы - пустой объект</param>
        private void BusyIndicator_OnInitialized(object sender, EventArgs e)
        {
            if (DataContext != null)
                ((dynamic)DataContext).OnInitialized(sender, e);
        }

        /// <summary>
        /// Header clicks from the expander template reach the view model the same late-bound way.
        /// </summary>
        private void OnHeaderSiteClick(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
                ((dynamic)DataContext).OnHeaderSiteClick(sender, e);
        }
    }
}
