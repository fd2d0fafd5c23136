using System.Windows;
using System.Windows.Markup;
using GalaSoft.MvvmLight.Messaging;

namespace MCD200Report.UIService
{
    /// <summary>
    /// Показывает представление модальным окном поверх главного окна.
    /// </summary>
    public class WindowService
    {
        /// <summary>
        /// Язык окна; не задан - язык по умолчанию.
        /// </summary>
        public XmlLanguage Language { get; set; }

        public bool? ShowDialogNoResize(string title, FrameworkElement view, WindowStyle style)
        {
            return ShowDialog(title, view, style, ResizeMode.NoResize, WindowState.Normal);
        }

        public bool? ShowDialogMaximized(string title, FrameworkElement view, WindowStyle style)
        {
            return ShowDialog(title, view, style, ResizeMode.CanResize, WindowState.Maximized);
        }

        /// <summary>
        /// Пока окно открыто, CloseViewMessage с именем типа его представления закрывает его с результатом сообщения.
        /// </summary>
        private bool? ShowDialog(string title, FrameworkElement view, WindowStyle style, ResizeMode resizeMode, WindowState state)
        {
            var window = new Window
            {
                Title = title,
                Content = view,
                WindowStyle = style,
                ResizeMode = resizeMode,
                WindowState = state,
                SizeToContent = state == WindowState.Maximized ? SizeToContent.Manual : SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.MainWindow
            };
            if (Language != null) window.Language = Language;

            Messenger.Default.Register<CloseViewMessage>(window, message =>
            {
                if (message.ViewName == view.GetType().Name) window.DialogResult = message.Result;
            }, true);
            try
            {
                return window.ShowDialog();
            }
            finally
            {
                Messenger.Default.Unregister<CloseViewMessage>(window);
            }
        }
    }
}
