/*
 * Binds the WPF dialog to the given view model. Unless the caller supplied its own CloseAction, it
 * installs one that sets DialogResult to true and closes, so the OK command makes ShowDialog
 * return true.
 */
using System.Windows;

namespace ExplorerPlugins.Common.Panlab.PanlabUI
{
    /// <summary>
    /// Interaction logic for DlgSelectSmartEventFiles.xaml
    /// </summary>
    public partial class DlgSelectSmartEventFiles : Window
    {
	
        public DlgSelectSmartEventFiles(DlgSelectSmartEventFilesViewModel viewModel)
        {
            InitializeComponent();
	        DataContext = viewModel;
	        if (viewModel.CloseAction == null)
	        {
		        viewModel.CloseAction = () =>
		        {
			        DialogResult = true;
			        Close();
		        };
	        }
        }
    }
}
