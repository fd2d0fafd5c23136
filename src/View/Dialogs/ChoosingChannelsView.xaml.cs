/*
 * Code-behind for the channel selection dialog view; the constructor only loads the layout
 * declared in its XAML.
 */
using System.Windows.Controls;

namespace MCD200Report.View.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для ChoosingChannelsView.xaml
    /// </summary>
    public partial class ChoosingChannelsView : UserControl
    {
        public ChoosingChannelsView()
        {
            InitializeComponent();
        }
    }
}
