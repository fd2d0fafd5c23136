using System.Windows;

namespace MCD200Report
{
    /// <summary>
    /// Главное окно приложения.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public MainWindow()
        {
            // DataContext and Content are set by the caller after construction.
            InitializeComponent();
        }
    }
}
