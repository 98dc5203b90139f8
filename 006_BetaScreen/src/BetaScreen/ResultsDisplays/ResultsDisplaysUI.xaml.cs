using System.Windows.Controls;

namespace BetaScreen.ResultsDisplays
{
    /// <summary>
    /// Interaction logic for ResultsDisplaysUI.xaml
    /// </summary>
    public partial class ResultsDisplaysUI : UserControl
    {
        public ResultsDisplaysUI()
        {
            // Loads the controls declared in ResultsDisplaysUI.xaml; must run before named
            // elements are used.
            InitializeComponent();
        }
    }
}
