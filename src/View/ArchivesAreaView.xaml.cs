/*
 * WPF user control code-behind whose only work is loading its XAML-defined layout.
 */
using MCD200Report.ViewModel;
using System.Windows.Controls;

namespace MCD200Report.View
{
    /// <summary>
    /// ArchivesAreaView.xaml 的交互逻辑
    /// </summary>
    public partial class ArchivesAreaView : UserControl
    {
        public ArchivesAreaView()
        {
            // Builds the elements declared in the control's XAML markup.
            InitializeComponent();
        }
    }
}
