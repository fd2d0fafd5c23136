/*
 * Loads its XAML and passes its Initialized event on to the data context.
 */
using System.Windows.Controls;


namespace MCD200Report.View
{
	/// <summary>Interaction logic for GridAreaView</summary>
	public partial class GridAreaView
	{
        public GridAreaView()
        {
		    InitializeComponent();
        }
        private void FrameworkElement_OnInitialized(object sender, System.EventArgs e)
        {
            // The call is bound at runtime, so a data context without a matching OnInitialized
            // method throws.
            if (DataContext != null) ((dynamic)DataContext).OnInitialized(sender, e);
        }
    }
}
