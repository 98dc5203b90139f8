/*
 * Code-behind for the offline sweep analyzer view. It only loads the XAML, and
 * OfflineSweepAnalyzer.LoadUI assigns the data contexts.
 */
using System.Windows;
using System.Windows.Controls;


namespace MellaNo.BranelorOfflineSweepAnalyzer
{
    /// <summary>
    /// Interaction logic for OfflineSweepAnalyzerUI.xaml
    /// </summary>
    public partial class OfflineSweepAnalyzerUI : UserControl
    {
        public OfflineSweepAnalyzerUI()
        {
            this.InitializeComponent();
        }
    }
}
