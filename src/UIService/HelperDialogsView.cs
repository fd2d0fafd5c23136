using System;
using System.Windows;
using MCD200Report.Common;

namespace MCD200Report.UIService
{
    /// <summary>
    /// Стандартные окна сообщений и вопросов.
    /// </summary>
    public static class HelperDialogsView
    {
        /// <summary>
        /// Сообщение об ошибке с текстом исключения; withDetails добавляет текст вложенного исключения.
        /// Можно вызывать из любого потока.
        /// </summary>
        public static void CallError(string message, Exception ex, bool withDetails = true)
        {
            var text = ex != null ? message + Environment.NewLine + ex.Message : message;
            if (withDetails && ex != null && ex.InnerException != null)
                text += Environment.NewLine + ex.InnerException.Message;
            var dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
                MessageBox.Show(text, AppEnviroment.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error);
            else
                dispatcher.Invoke(new Action(() => CallError(message, ex, withDetails)));
        }

        public static MessageBoxResult CallQuestionYesNo(string message, string caption)
        {
            return MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        public static MessageBoxResult CallQuestionYesNoCancel(string message, string caption)
        {
            return MessageBox.Show(message, caption, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        }
    }
}
