using System;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using MCD200Report.Common;
using MCD200Report.IoC;
using MCD200Report.Service;
using MCD200Report.ViewModel;
using Ninject;
using NLog;
using Application = System.Windows.Application;

namespace MCD200Report
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Выполняет инициализацию приложения
        /// </summary>
        /// <param name="e">Параметры инициализации</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Archives are read in code page 1251, which .NET has only through this provider.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            try
            {
                // Startup details are written before any handler or service is set up, so they are
                // logged even if the rest of startup fails.
                if (logger != null)
                {
                    logger.Info("Запуск приложения " + AppEnviroment.ApplicationName);

                    var osInfo = string.Format("OS Version ==> {0}.", Environment.OSVersion);
                    var appInfo = "Application Version ==> Unknown";

                    // GetEntryAssembly can return null when the process was not started from a
                    // managed entry point; the version then stays "Unknown".
                    if (Assembly.GetEntryAssembly() != null)
                    {
                        appInfo = string.Format("Application Version ==> {0}",
                            Assembly.GetEntryAssembly().GetName().Version);
                    }

                    logger.Info(osInfo);
                    logger.Info(appInfo);
                }

       
                // The AppDomain handler sees unhandled exceptions from any thread. ThreadException
                // fires only for exceptions on a Windows Forms UI thread.
                AppDomain.CurrentDomain.UnhandledException
                    += GlobalUnhandledExceptionHandler;
                System.Windows.Forms.Application.ThreadException
                    += GlobalThreadExceptionHandler;

                // Ninject resolves the view model with its dependencies. The view is created
                // directly and receives the view model only by inheriting the window's
                // DataContext.
                var vm = IocService.Instance.Kernel.Get<MainViewModel>();
                var view = new View.MainView();

                MainWindow mw = new MainWindow
                                    {
                                        DataContext = vm,
                                        Content = view
                                    };
                mw.Show();
            }
                
            catch (Exception ex)
            {
                if (logger != null)
                    logger.Fatal(
                        "Приложение не может быть загружено, так как возникли ошибки в процессе инициализации. Обратитесь к администратору!",
                        ex);
                // No window was shown, so nothing would ever close the application.
                Shutdown(1);
            }

        }

        /// <summary>
        /// Обработчик событий, связанных с выбрасыванием ошибок, необработанных приложением
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void GlobalUnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = (Exception)e.ExceptionObject;
            // A null InnerException adds nothing to the concatenated text.
            logger.Error(ex.Message + "\n" + ex.StackTrace + "\n" + ex.InnerException);
        }

        /// <summary>
        /// Обработчик событий, связанных с выбрасыванием ошибок, необработанных Thread
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void GlobalThreadExceptionHandler(object sender, ThreadExceptionEventArgs e)
        {
            var ex = e.Exception;
            logger.Error(ex.Message + "\n" + ex.StackTrace + "\n" + ex.InnerException);
        }

        /// <summary>
        /// Объект записи логов
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();
    }
}
