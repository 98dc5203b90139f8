using System.Windows.Controls;

namespace BetaScreen
{
    /// <summary>
    /// The control the Beta-Screen instruments show (LoadUI): experiment controls, displays and results.
    /// </summary>
    public partial class BetaScreenUI : UserControl
    {
        public BetaScreenUI()
        {
            // Builds the control tree from the XAML. No data context is assigned here.
            InitializeComponent();
        }
    }
}
