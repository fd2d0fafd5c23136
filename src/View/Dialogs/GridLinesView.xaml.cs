using System.Windows.Controls;

namespace MCD200Report.View.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для GridLinesView.xaml
    /// </summary>
    public partial class GridLinesView : UserControl
    {
        public GridLinesView()
        {
            // Loads the XAML; named fields such as useUserTicksAxeX stay null until this runs.
            InitializeComponent();
        }
    }
}
