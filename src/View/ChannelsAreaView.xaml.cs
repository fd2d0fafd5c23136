/*
 * WPF user control code-behind with no logic beyond loading its XAML-defined layout.
 */
using MCD200Report.ViewModel;
using System.Windows.Controls;

namespace MCD200Report.View
{
    /// <summary>
    /// ChannelsAreaView.xaml 的交互逻辑
    /// </summary>
    public partial class ChannelsAreaView : UserControl
    {
        public ChannelsAreaView()
        {
            // Creates the control's content from its markup; named elements exist only after this
            // call.
            InitializeComponent();
        }
    }
}
