/*
 * Code-behind for the offline spike sorter view; it only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace MellaNo.PriveLia
{
    public partial class OfflineSpikeSorterUI : UserControl
    {
        public OfflineSpikeSorterUI()
        {
            InitializeComponent();
        }
    }
}
