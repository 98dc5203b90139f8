/*
 * Base class for one headstage's control. It owns an id, experiment settings built from that id
 * and an Analyzer configured from those settings. SetElectrodes rebuilds the analyzer's channels
 * and a map from HardwareID to electrode, then lets the subclass refresh its own electrode
 * information. Static helpers build time-stamped export file names.
 */
using BetaScreen.Analysis;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using System;
using System.Collections.Generic;

namespace BetaScreen
{
  public abstract class ControlBase
  {

    protected abstract void UpdateElectrodeInfo();

    public abstract void StartDataProcessing();

    public abstract void StopDataProcessing();

    public abstract void AddElectrodeData(RawDataPacket<int> rawDataPacket);

    public int ID
    {
      get { return id; }
    }
    private readonly int id;

    public SettingsExperiment Settings
    {
      get { return settings; }
    }
    private readonly SettingsExperiment settings;

    public Analyzer Analyzer
    {
      get { return analyzer; }
    }
    private readonly Analyzer analyzer;

    public IReadOnlyDictionary<int, MeaElectrode> Electrodes { get { return electrodes; } }
    private Dictionary<int, MeaElectrode> electrodes = new Dictionary<int, MeaElectrode>();

    /// <summary>
    /// Settings must be created before the analyzer, because the analyzer is built from
    /// Settings.Analysis.
    /// </summary>
    protected ControlBase(int id)
    {
      this.id = id;
      settings = new SettingsExperiment(id);
      analyzer = new Analyzer(Settings.Analysis);
    }

    public void SetInputStreamInfo(InfoStreamAnalog infoStreamAnalog)
    {
      Analyzer.SetInputStreamInfo(infoStreamAnalog);
    }

    /// <summary>
    /// Analyzer channels are replaced before the map is rebuilt. A duplicate HardwareID makes
    /// Dictionary.Add throw after the channels have already changed, and UpdateElectrodeInfo then
    /// never runs.
    /// </summary>
    public void SetElectrodes(List<MeaElectrode> electrodes)
    {
      this.Analyzer.RemoveChannels();
      foreach (var electrode in electrodes)
        this.Analyzer.AddChannel(electrode.HardwareID);
      this.electrodes.Clear();
      foreach (var electrode in electrodes)
        this.electrodes.Add(electrode.HardwareID, electrode);
      UpdateElectrodeInfo();
    }

    /// <summary>
    /// The result is the timestamp followed by "_Result", plus " Headstage X" when the label X is
    /// given.
    /// </summary>
    public static string GetExportFileNameWithoutExtension(DateTime timeStamp, string headStageLabel = null)
    {
      string result = DateTimeToString(timeStamp) + "_Result";
      if (headStageLabel != null)
        result += " Headstage " + headStageLabel;
      return result;
    }

    public static string DateTimeToString(DateTime timeStamp)
    {
      // Uses a 24-hour clock with hyphens and underscores instead of colons, so the text can be
      // used in file names.
      return timeStamp.ToString("yyyy-MM-dd_HH-mm-ss");
    }

  }
}
