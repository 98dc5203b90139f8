using System.Windows.Controls;

namespace ExplorerPlugins.SyreNor
{

    /// <summary>
    /// Interaction logic for SweepExplorerUI.xaml
    /// </summary>
    public partial class SweepExplorerUI : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SweepExplorerUI()
        {
            // Must run first so the elements declared in the XAML exist.
            InitializeComponent();
        }
    }
}
