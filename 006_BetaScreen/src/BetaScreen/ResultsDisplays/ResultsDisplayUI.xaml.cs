using System.Windows.Controls;

namespace BetaScreen.ResultsDisplays
{
    /// <summary>
    /// Base ViewModel that handles a single results display. This can only display one combination of compound x group x
    /// lower/output. The view is linked per data template from the main view per collection of result displays.
    /// </summary>
    public partial class ResultsDisplayUI : UserControl // Base user control 
    {
        /// <summary>
        /// The view is created through a data template for each item in the results display
        /// collection, and that template supplies its DataContext.
        /// </summary>
        public ResultsDisplayUI()
        {
            InitializeComponent();
  
        }
    }
}
