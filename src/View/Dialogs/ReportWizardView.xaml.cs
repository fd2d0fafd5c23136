/*
 * Code-behind for the report wizard dialog view; the constructor only builds the component tree
 * declared in its XAML.
 */
namespace MCD200Report.View.Dialogs
{
    using System.Windows.Controls;

    using Ninject;

    /// <summary>
    /// Логика взаимодействия для ReportWizardView.xaml
    /// </summary>
    public partial class ReportWizardView : UserControl
    {
        public ReportWizardView()
        {
            this.InitializeComponent();
        }
    }
}
