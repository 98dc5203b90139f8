using System.Windows;

namespace ExplorerPlugins.EvraNo
{
    /// <summary>
    /// Export dialog of the Spike Explorer: column layout and event duration of the timestamp export
    /// </summary>
    public partial class DlgExport : Window
    {
        public DlgExport()
        {
            InitializeComponent();
        }
    }
}
