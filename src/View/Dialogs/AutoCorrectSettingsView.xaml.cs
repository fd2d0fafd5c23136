/*
 * Code-behind for the auto-correct settings dialog view, whose constructor only loads the layout
 * defined in its XAML.
 */
namespace MCD200Report.View.Dialogs
{
    using System.Windows.Controls;

    /// <summary>
    /// Логика взаимодействия для AutoCorrectSettingsView.xaml
    /// </summary>
    public partial class AutoCorrectSettingsView : UserControl
    {
        public AutoCorrectSettingsView()
        {
            this.InitializeComponent();
        }
    }
}
