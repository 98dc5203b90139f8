/*
 * Code-behind for the offline spike detector panel. Each button handler acts only when the
 * DataContext is an OfflineSpikeDetectorViewModel: it forwards the click to that model and marks
 * the event handled. In any other case the click is left unhandled.
 */
using System.Windows;
using System.Windows.Controls;
using CommonInstruments.CommonSpikeDetector;
using CyriVan;

namespace MellaNo.QualeVio
{
    public partial class OfflineSpikeDetectorUI : UserControl
    {
        public OfflineSpikeDetectorUI()
        {
            InitializeComponent();
        }
        private void BtnCalculateStatistics_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is OfflineSpikeDetectorViewModel dataContext)
            {
                // The two statistics buttons differ only in the flag they pass to
                // RemeasureStatistics: false here, and true for the reset button.
                dataContext.RemeasureStatistics(false);
                e.Handled = true;
            }
        }

        private void BtnRsetTs_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is OfflineSpikeDetectorViewModel dataContext)
            {
                dataContext.RemeasureStatistics(true);
                e.Handled = true;
            }
        }

        private void ApplySpikeParameters_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is OfflineSpikeDetectorViewModel dataContext)
            {
                // Copies the selected spike detector settings to every array through the view
                // model.
                dataContext.ApplySpikeDetectorParametersToAllArrays();
                e.Handled = true;
            }
        }

        private void BtnAbsoluteThreshold_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is OfflineSpikeDetectorViewModel dataContext)
            {
                dataContext.ApplyAbsoluteThreshold();
                e.Handled = true;
            }
        }
    }
}
