using System.Windows;
using System.Windows.Controls;

namespace MCD200Report.View.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl
    {
        public AboutView()
        {
            // Loads the XAML; the Close button field stays null until this runs.
            InitializeComponent();
        }
    }
}
