/*
 * View model for the offline spike analyzer that adds an export toggle, kept in the analyzer's
 * settings, to the shared base view model.
 */
namespace MellaNo.NorsaRo
{
  using CommonInstruments.CommonSpikeAnalyzer;

  public class OfflineSpikeAnalyzerViewModel : SpikeAnalyzerViewModelBase
  {
    public OfflineSpikeAnalyzerViewModel() : base(null)
    {
    }

    public OfflineSpikeAnalyzerViewModel(OfflineSpikeAnalyzer spikeAnalyzer) : base(spikeAnalyzer)
    {
    }

    public bool ExportAnalyzerResults
    {
      get => spikeAnalyzer.SpikeAnalyzerSettings.ExportAnalyzerResults;
      set
      {
        spikeAnalyzer.SpikeAnalyzerSettings.ExportAnalyzerResults = value;
        // Only switching export on asks the analyzer to choose an export file, after the flag is
        // stored; switching it off just clears the setting.
        if (value)
        {
          ((OfflineSpikeAnalyzer)spikeAnalyzer).SelectExportFile();
        }
      }
    }
  }
}
