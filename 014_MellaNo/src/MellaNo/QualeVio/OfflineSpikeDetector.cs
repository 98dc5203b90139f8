/*
 * Runs threshold-based spike detection on recorded raw data and publishes the spike timestamps and
 * spike cutouts on two output ports. It works in one of two modes. In Analyzer mode,
 * DoContinuousWork receives packets in sequence and may hold them back until the statistics window
 * is full. It then passes each packet through a three-slot sliding list, so that a packet is only
 * analysed once the packet after it is present. In Explorer mode, HandleExplorerDataPacket treats
 * each packet as a standalone view and runs detection on it at once. Both paths share
 * rawDataPackets, detectionDataStore and the statistics-estimation flags from the base class, and
 * both end in SendTimestampsAndCutouts, which routes the output by the current mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using CommonInstruments.CommonSpikeDetector;
using BranelorDisplayControls.SpikeOfflineDisplay.CutoutDisplay;
using BranelorDisplayControls.SpikeOfflineDisplay.TimestampDisplay;
using WelraTra.Helper;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using static NorneMex.Core.Instruments.Accessories.VisualAppearance;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using CaldaNor;
using static CaldaNor.ForeachHelper;

namespace MellaNo.QualeVio
{
  /// <summary>
  /// The instrument for offline spike detection/
  /// </summary>
  [BranelorExtensionMetadata(
      UniqueName = "OfflineSpikeDetector",
      Description = "Offline spike detection instrument",
      DisplayName = "Spike Detector",
      DeviceCategory = "None",
      PaletteCategory = "Neuro",
      Guid = "4B890D2E-7DEA-422B-B7E1-DB5C0B8BA037",
      OperationMode = "Analyzer",
      VersionMajor = 1,
      VersionMinor = 6,
      VersionPatchLevel = 0,
      VersionBuild = "0",
      ReleaseTag = "Public",
      StatusTag = "Standard",
      Cardinality = "Multiple",
      BundleName = "MellaNo",
      Author = "Example Labs",
      Copyright = "(c) 2014 - 2018 Example Labs. All rights reserved.",
      Url = "http://www.examplelabs.example",
      IconImagePath = "Resources/OfflineSpikeDetectorIcon.png")]
  public class OfflineSpikeDetector : SpikeDetectorBase
  {
    /// <summary>
    /// describes the instrument mode that has to be distinguished for the explorer and analyzer case
    /// </summary>
    private enum SpikeDetectorMode
    {
      /// <summary>
      /// not clear
      /// </summary>
      Undefined = 0,

      /// <summary>
      /// in explorer mode
      /// </summary>
      Explorer = 1,

      /// <summary>
      /// in analyzer mode
      /// </summary>
      Analyzer = 2
    };

    /// <summary>
    /// Current mode of the spike detector
    /// </summary>
    private SpikeDetectorMode offlineSpikeDetectorMode;

    /// <summary>
    /// If true, structures are reset on next data point
    /// </summary>
    private bool initStructures;

    /// <summary>
    /// X-axis offset provided by the Excplorer, if any
    /// </summary>
    private long explorerXAxisOffset;

    /// <summary>
    /// X-axis range provided by the Excplorer, if any
    /// </summary>
    private long explorerXAxisRange;

    /// <summary>
    /// Returns the first available settings. Instrument works only with one mea layout, therefore call of this function is valid.
    /// </summary>
    public override SpikeDetectorParameter GetDetectorSettings(int arrayIndex)
    {
      // The arrayIndex argument is ignored. This returns the first entry of the settings
      // dictionary, and First() throws if the dictionary is empty.
      return SpikeDetectorSettings.DetectorSettings.First().Value;
    }

    /// <summary>
    /// Buffer for raw data packets. Required to store some data for statistical estimation.
    /// </summary>
    private readonly List<RawDataPacket<int>> rawDataPacketBuffer = new List<RawDataPacket<int>>();

    /// <summary>
    /// Constructor
    /// </summary>
    public OfflineSpikeDetector()
    {
      // The order here matters: the base class flags this as offline, Settings and the streams are
      // created, and only then is the view model built with a reference to this instance.
      isOfflineInstrument = true;

      this.Settings = new SpikeDetectorSettings();
      this.InitializeStreams();

      spikeDetectorViewModel = new OfflineSpikeDetectorViewModel(this);
      detectionDataStore = new DetectionDataStore();
      rawDataPackets = new List<RawDataPacket<int>>();
      // These maps translate an input channel id into the id used in outgoing timestamp and
      // segment packets. Channels without an entry are skipped when sending.
      mapChannelIdToTimestampId = new Dictionary<int, int>();
      mapChannelIdToSegmentId = new Dictionary<int, int>();
      // The mode stays Undefined until either DoResumeDataProcessing (Analyzer) or
      // HandleExplorerStarted (Explorer) runs.
      offlineSpikeDetectorMode = SpikeDetectorMode.Undefined;
    }

    /// <summary>
    /// Set the settings of the Instrument
    /// </summary>
    /// <param name="xmlSettingsNodeString"></param>
    /// <param name="pathToConfigFiles"></param>
    /// <returns>Result tuple</returns>
    public override ResultTuple SetSettingsFromXmlString(String xmlSettingsNodeString, String pathToConfigFiles)
    {
      SpikeDetectorSettings newSettings;

      // The string must be XML whose root element has a child node. The first child is serialized
      // again and passed on as the settings XML, and malformed XML makes XElement.Parse throw.
      ResultTuple ret = SpikeDetectorSettings.FromXmlString(
          XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(),
          out newSettings);

      // The settings are replaced with whatever FromXmlString produced through its out parameter,
      // and its result tuple is returned unchanged to the caller.
      SpikeDetectorSettings = newSettings;
      this.UserDefinedInstrumentName = this.SpikeDetectorSettings.UserDefinedName;

      // During construction the view model may not exist yet. In that case only the
      // instrument-side settings and name are updated here.
      if (spikeDetectorViewModel != null)
      {
        ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeTsDisplayViewModel.SetSpikeDetectorDisplaySettings(newSettings.SpikeDetectorDisplaySettings);
        spikeDetectorViewModel.UserDefinedInstrumentName = this.SpikeDetectorSettings.UserDefinedName;
      }

      return ret;
    }

    /// <summary>
    /// Setup the UI
    /// </summary>
    /// <returns>user interface</returns>
    protected override FrameworkElement LoadUI()
    {
      OfflineSpikeDetectorUI view = new OfflineSpikeDetectorUI();

      view.DataContext = null;
      // The time-stamp display, the cutout display and the multiwell panel each get their own view
      // model, taken from the composite detector view model.
      view.DataContext = spikeDetectorViewModel;
      view.SpikeOfflineDisplay.SpikeTsDisplay.DataContext = ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeTsDisplayViewModel;
      view.SpikeOfflineDisplay.SpikeCutoutDisplay.DataContext = ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeCutoutDisplayViewModel;
      view.MultiwellLayoutPanel.DataContext = spikeDetectorViewModel.MultiwellLayoutViewModel;

      // The layout is applied as a regular update, not as one coming from deserialization.
      this.SetLayout(false);

      return view;
    }

    /// <see cref="NorneMex.Core.Instruments.Accessories.VisualAppearance.IInitialVisualAppearance.HandleUserDefinedInstrumentNameChanged"/>
    protected override void HandleUserDefinedInstrumentNameChanged()
    {
      spikeDetectorViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
    }

    /// <see cref="NorneMex.Core.Instruments.Accessories.VisualAppearance.IVisualAppearance.ThemeChanged"/>
    public override void ThemeChanged(Theme oldTheme, Theme newTheme)
    {
      spikeDetectorViewModel.ThemeChanged(oldTheme, newTheme);
    }

    /// <summary>
    /// Start data processing
    /// </summary>
    /// <param name="args">Start data acquisition related arguments</param>
    /// <returns>Result tuple</returns>
    protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
    {
      // Starting is handled as a resume from time 0, so start and resume share one initialization
      // path.
      this.DoResumeDataProcessing(0);

      return ResultTuple.CreateOkTuple();
    }

    /// <summary>
    /// Stop data processing
    /// </summary>
    /// <returns>Result tuple</returns>
    protected override ResultTuple DoStopDataProcessing()
    {
      ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).IsDataAcquisitionRunning = false;

      return ResultTuple.CreateOkTuple();
    }

    /// <summary>
    /// Suspend data processing
    /// </summary>
    /// <returns>Result tuple</returns>
    protected override ResultTuple DoSuspendDataProcessing()
    {
      return ResultTuple.CreateOkTuple();
    }

    /// <summary>
    /// Resume data processing
    /// </summary>
    /// <param name="currentTimeStampInNanoSeconds">The current timestamp in nano seconds</param>
    /// <returns>Result tuple</returns>
    protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
    {
      // The mode is switched to Analyzer before the input check, so it changes even when no input
      // stream is connected yet.
      this.offlineSpikeDetectorMode = SpikeDetectorMode.Analyzer;

      // Without input stream settings there is nothing to set up, and the call still reports
      // success.
      if (this.GetInPortStreamSettings() == null)
      {
        return ResultTuple.CreateOkTuple();
      }

      ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).IsDataAcquisitionRunning = true;
      this.ResetDetectionData();

      // The time-stamp display axis is reset to start at 0 and span the last range reported by the
      // Explorer, scaled by 1,000,000. This runs asynchronously on the UI dispatcher.
      UIAction.BeginInvoke(new Action(() =>
      {
        ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeTsDisplayViewModel.SetXAxisRange(0, explorerXAxisRange / 1000000.0);
      }));

      // Per-channel detection state and the packet list are not cleared here but in
      // DoContinuousWork, when the next data packet arrives, because that packet supplies the
      // channel ids.
      initStructures = true;

      // Statistics are only measured again when no estimates exist. Existing estimates from an
      // earlier run are reused.
      if (detectionDataStore.statValEstimates.Count == 0)
      {
        EstimateStatisticalValues = true;
        forAllArrays = true;
      }

      return ResultTuple.CreateOkTuple();
    }

    /// <summary>
    /// Do the data processing
    /// </summary>
    /// <param name="dataEventArgs">The event arguments containing the data packet</param>
    protected override void DoContinuousWork(DataEventArgs dataEventArgs)
    {
      StreamSettings rawDataStreamSettings = this.GetInPortStreamSettings();

      if (rawDataStreamSettings == null || this.IsDataAcquisitionCanceled)
      {
        return;
      }

      // A stop packet ends the run. It forwards stop events on both output ports and tells the
      // progress handler that the raw stream is finished.
      StopPacketEventsArgs stopPacketEvent = dataEventArgs as StopPacketEventsArgs;

      if (stopPacketEvent != null)
      {
        StreamID rawDataStreamId = this.GetInPortStreamSettings().StreamID;

        this.Ports.GetDataOutPort(EnStreamType.EnSpikeTimestamps).SendEvtStopPacket(new StopPacketEventsArgs(spikeDetectorTimestampStreamSettings.StreamID));
        this.Ports.GetDataOutPort(EnStreamType.EnSpikeSweeps).SendEvtStopPacket(new StopPacketEventsArgs(spikeDetectorSegmentStreamSettings.StreamID));

        progressHandler.SetStreamFinished(rawDataStreamId);
        return;
      }

      // Every event that is not a stop packet is treated as a data packet from here on.
      var dataPacketEvent = dataEventArgs as DataPacketEventArgs;

      // This is the first packet after a resume. Each channel in it starts with next detection
      // time 0 and no last measured value, and the sliding packet list is emptied.
      if (initStructures)
      {
        detectionDataStore.nextDetectionTimeStamp.Clear();
        detectionDataStore.lastMeasuredValue.Clear();
        rawDataPackets.Clear();

        foreach (int channelId in dataPacketEvent.DataPacket.Data.Keys)
        {
          detectionDataStore.nextDetectionTimeStamp[channelId] = 0L;
          detectionDataStore.lastMeasuredValue[channelId] = null;
        }

        if (EstimateStatisticalValues)
        {
          detectionDataStore.statValEstimates.Clear();
          // The statistics window starts at the first packet of the run.
          tsBeginStatEstimation = dataPacketEvent.DataPacket.From;
        }

        initStructures = false;
      }

      // RemeasureStatisticalValues sets the window start to null in Analyzer mode. The window then
      // restarts at the current packet.
      if (!TsBeginStatEstimation.HasValue)
      {
        detectionDataStore.statValEstimates.Clear();
        tsBeginStatEstimation = dataPacketEvent.DataPacket.From;
      }

      if (EstimateStatisticalValues)
      {
        // Packets that begin inside the measuring window are held back and not detected yet. For
        // example, with the window starting at 0 and MeasureTime 10, packets starting at 0 through
        // 9 are buffered, and the packet starting at 10 ends the window.
        if (dataPacketEvent.DataPacket.From < TsBeginStatEstimation + SpikeDetectorSettings.MeasureTime)
        {
          rawDataPacketBuffer.Add(dataPacketEvent.DataPacket);
          return;
        }
      }

      // Only the buffered packets feed the statistics. The packet that closed the window is not
      // part of them. The earliest buffered packet marks the estimation start shown in the view
      // model.
      if (EstimateStatisticalValues)
      {
        foreach (var item in rawDataPacketBuffer.WithIndex())
        {
          this.AddDataToStatisticalValEstimates(item.Value);
          if (item.Index == 0)
          {
            ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).UpdateBeginEstimation(item.Value.From);
          }
        }

        // The flag is cleared before thresholds are derived. Later packets in this run go straight
        // to detection.
        EstimateStatisticalValues = false;
        this.CalcAbsolutThresholdsFromStatistics(true, true);
      }

      // Held-back packets are detected in arrival order, ahead of the current packet, so the
      // sliding list sees the stream in sequence.
      while (rawDataPacketBuffer.Count > 0)
      {
        DoSpikeDetection(rawDataPacketBuffer[0]);
        rawDataPacketBuffer.RemoveAt(0);
      }

      DoSpikeDetection(dataPacketEvent.DataPacket);
    }

    /// <summary>
    /// Keeps at most three packets in rawDataPackets. After the first packet of a run nothing is
    /// detected. After the second packet, packet 0 is detected once. From then on each new packet
    /// is the third entry and the middle one is detected. Trace A, B, C, D: A returns; B detects A;
    /// C detects B, and the list becomes [B, C]; D detects C, and the list becomes [C, D].
    /// </summary>
    private void DoSpikeDetection(RawDataPacket<int> dataPacket)
    {
      // This list is shared with the Explorer path and with RecalculateAndDrawSpikes, and
      // DetectSpikes reads packets from it by index.
      rawDataPackets.Add(dataPacket);

      if (rawDataPackets.Count == 1)
      {
        return;
      }

      // Buffering is required for detections across two data packates
      // if the threshold was detected at the end of a packet. The second
      // data packet is required for reading the cutouts of the spikes.
      // Depending on the data rate and the size of cutouts it can happen,
      // that the second packet does not contain enough data to read the cutout.
      // Therefore one packet is buffered until the next packet arrives and then
      // is written back on the place in the list where the first packet emerge.
      // Otherwise the spike cutouts cannot be read from the following raw data
      // packets. The second packet in the list must be copied forward to its
      // position.
      if (rawDataPackets.Count == 2)
      {
        // The count is only 2 here once per run, right after initialization. Every later call
        // arrives with two entries left over from the shift below, so the count reaches 3.
        DetectSpike(0);
      }

      if (rawDataPackets.Count == 3)
      {
        DetectSpike(1);
        // check wether packet in the middle contains a detection after the last sample of packet, in both detection modes
        if (rawDataPackets[2].Data.First().Value.Last)
        {
          // The newest packet is normally detected only when its successor arrives. If the Last
          // flag on its first channel's data is set, it is detected right away.
          DetectSpike(2);
        }

        // buffer packet for one step
        rawDataPackets[0] = rawDataPackets[1];

        // load for next step
        rawDataPackets[1] = rawDataPackets[2];

        // don't buffer last packet, it must be deleted for the next run
        rawDataPackets.RemoveAt(2);
      }
    }

    /// <summary>
    /// Detects spikes in the packet at index i of rawDataPackets and publishes the results. The
    /// display is updated first, then the first-data notices, then the timestamps and cutouts, and
    /// finally a progress event with the packet end time on each of the two streams.
    /// </summary>
    private void DetectSpike(int i)
    {
      Dictionary<int, List<long>> spikes;
      Dictionary<int, List<SpikeDetectorBase.SpikeCutout>> cutouts;

      // detect spikes for the unbuffered packet
      this.DetectSpikes(
          i,
          out spikes,
          out cutouts);

      // Only the spike timestamps go to the display here. The cutouts from this packet are sent on
      // the output port but are not drawn by this path.
      this.BufferedSampleFeedback(rawDataPackets[i], spikes);

      // Inform display voltage explorer about received sweep data packages.
      this.Ports.GetDataOutPort(EnStreamType.EnSpikeTimestamps).SendEvtFirstData(new ProgressEventArgs(rawDataPackets[i].To, this.spikeDetectorTimestampStreamSettings.StreamID));
      this.Ports.GetDataOutPort(EnStreamType.EnSpikeSweeps).SendEvtFirstData(new ProgressEventArgs(rawDataPackets[i].To, this.spikeDetectorSegmentStreamSettings.StreamID));

      this.SendTimestampsAndCutouts(rawDataPackets[i].From, rawDataPackets[i].To, spikes, cutouts);

      // Spike module sends the rawData progress, but only with the settings.PreTrigger
      ProgressEventArgs progressEventArgs =
          new ProgressEventArgs(rawDataPackets[i].To, this.spikeDetectorTimestampStreamSettings.StreamID);
      this.Ports.GetDataOutPort(EnStreamType.EnSpikeTimestamps).SendEvtProgress(progressEventArgs);

      // No calculation taking place, but progress needs to be updated nonetheless.
      ProgressEventArgs segmentProgressEventArgs = new ProgressEventArgs(
          rawDataPackets[i].To, this.spikeDetectorSegmentStreamSettings.StreamID);
      this.Ports.GetDataOutPort(EnStreamType.EnSpikeSweeps).SendEvtProgress(segmentProgressEventArgs);
    }

    /// <summary>
    /// Send timestamps and cutouts
    /// </summary>
    /// <param name="from">from</param>
    /// <param name="to">to</param>
    /// <param name="spikeTimeStamps">spike timestamps</param>
    /// <param name="spikeCutouts">spike cutouts data</param>
    private void SendTimestampsAndCutouts(long from, long to, Dictionary<int, List<long>> spikeTimeStamps, Dictionary<int, List<SpikeDetectorBase.SpikeCutout>> spikeCutouts)
    {
      // A null dictionary is tolerated, and then no timestamp events are sent. Channels with an
      // empty list or without a timestamp id mapping produce no event.
      if (spikeTimeStamps != null)
      {
        foreach (int channelId in spikeTimeStamps.Keys)
        {
          if (mapChannelIdToTimestampId.ContainsKey(channelId) && spikeTimeStamps[channelId].Count > 0)
          {
            int timestampId = mapChannelIdToTimestampId[channelId];
            // Each spike time becomes a TimeStamp with -1 as its second argument. One
            // DataTimeStamp event is sent per channel, covering from to to.
            TimeStamp[] timestamps = spikeTimeStamps[channelId].Select(k => new TimeStamp(k, -1)).ToArray();
            DataTimeStamp dataPacket = new DataTimeStamp(timestampId, from, to, false, timestamps);

            SpikeTimestampsEventArgs dataEventArgs = new SpikeTimestampsEventArgs(spikeDetectorTimestampStreamSettings.StreamID, dataPacket);

            // Explorer mode uses the explorer data channel. In both Analyzer and Undefined mode,
            // timestamps go out as new spike timestamps.
            if (offlineSpikeDetectorMode == SpikeDetectorMode.Explorer)
            {
              this.Ports.GetDataOutPort(EnStreamType.EnSpikeTimestamps).SendEvtExplorerDatapacket(dataEventArgs);
            }
            else
            {
              this.Ports.GetDataOutPort(EnStreamType.EnSpikeTimestamps).SendEvtNewSpikeTimestamps(dataEventArgs);
            }
          }
        }
      }

      Dictionary<int, List<DataSegment<int>>> spikeSegments = new Dictionary<int, List<DataSegment<int>>>();

      if (spikeCutouts != null)
      {
        foreach (int channelID in spikeCutouts.Keys)
        {
          int segmentID;
          // Unlike the timestamps, a mapped channel with an empty cutout list still gets an entry,
          // with an empty segment list.
          if (mapChannelIdToSegmentId.TryGetValue(channelID, out segmentID))
          {
            List<DataSegment<int>> segmentList = new List<DataSegment<int>>();

            foreach (SpikeDetectorBase.SpikeCutout cutout in spikeCutouts[channelID])
            {
              // Each cutout becomes its own segment, holding one channel's samples keyed by that
              // channel id and timed at the cutout timestamp.
              Dictionary<int, int[]> helper = new Dictionary<int, int[]> { { channelID, cutout.Data.ToArray() } };
              segmentList.Add(new DataSegment<int>(segmentID, cutout.Timestamp, false, helper, 0));
            }

            spikeSegments.Add(channelID, segmentList);
          }
        }
      }

      // A single sweeps event covering from to to is built on every call, even when no channel has
      // cutouts.
      DataSweepsEventArgs dataSegmentEvent = new DataSweepsEventArgs(
          this.spikeDetectorSegmentStreamSettings.StreamID,
          from,
          to,
          spikeSegments);

      // A sweeps event is only sent in Explorer or Analyzer mode. While the mode is Undefined, the
      // cutouts are dropped.
      if (offlineSpikeDetectorMode == SpikeDetectorMode.Explorer)
      {
        Ports.GetDataOutPort(EnStreamType.EnSpikeSweeps).SendEvtExplorerDatapacket(dataSegmentEvent);
      }
      else if (offlineSpikeDetectorMode == SpikeDetectorMode.Analyzer)
      {
        Ports.GetDataOutPort(EnStreamType.EnSpikeSweeps).SendEvtNewDataSweeps(dataSegmentEvent);
      }
    }

    /// <see cref="CommonInstruments.CommonSpikeDetector.SpikeDetectorBase.HandleExplorerDataPacket(DataEventArgs)"/>
    protected override void HandleExplorerDataPacket(DataEventArgs dataEventArgs)
    {
      // In Explorer mode each packet is handled alone. Detection state is reset per channel for
      // every packet, so no threshold crossing is carried over from an earlier view.
      DataPacketEventArgs packetEvent = dataEventArgs as DataPacketEventArgs;

      foreach (int channelId in packetEvent.DataPacket.Data.Keys)
      {
        detectionDataStore.nextDetectionTimeStamp[channelId] = 0L;
        detectionDataStore.lastMeasuredValue[channelId] = null;
      }

      ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeTsDisplayViewModel.SetXAxisRange(packetEvent.DataPacket.From/1000000.0, packetEvent.DataPacket.To/1000000.0);

      // When estimation is pending, statistics come from this single packet and the thresholds are
      // calculated at once, before detection runs on the same packet.
      if (EstimateStatisticalValues)
      {
        this.AddDataToStatisticalValEstimates(packetEvent.DataPacket);
        //has to be the first call of AddDataToStatisticalValEstimates because of the algorithm to update structures
        ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).UpdateBeginEstimation(packetEvent.DataPacket.From);
        CalcAbsolutThresholdsFromStatistics(true, true);
        EstimateStatisticalValues = false;
      }
      
      // Detection and feedback use the entry at index 0. HandleExplorerStarted empties this list
      // at the start of each Explorer session.
      rawDataPackets.Add(packetEvent.DataPacket);
      Dictionary<int, List<long>> spikes;
      Dictionary<int, List<SpikeDetectorBase.SpikeCutout>> cutouts;

      // detect spikes for the unbuffered packet
      this.DetectSpikes(0, out spikes, out cutouts);
      
      // Unlike the Analyzer path, this draws both the electrode data and the cutouts, and it adds
      // them to the existing display content.
      SampleFeedback(rawDataPackets[0], spikes, cutouts);
      SendTimestampsAndCutouts(rawDataPackets[0].From, rawDataPackets[0].To, spikes, cutouts);
    }

    /// <see cref="CommonInstruments.CommonSpikeDetector.SpikeDetectorBase.HandleExplorerStarted(long)"/>
    protected override void HandleExplorerStarted(long startTime)
    {
      // The start notice is forwarded downstream before any local state is reset.
      Ports.GetDataOutPort(EnStreamType.EnSpikeSweeps).SendEvtExplorerStarted(startTime);
      Ports.GetDataOutPort(EnStreamType.EnSpikeTimestamps).SendEvtExplorerStarted(startTime);

      // Switching to Explorer clears the displays, both packet lists and the per-channel detection
      // state. HandleExplorerDataPacket then fills the detection state again per packet.
      offlineSpikeDetectorMode = SpikeDetectorMode.Explorer;
      this.ResetDetectionData();
      rawDataPackets.Clear();
      rawDataPacketBuffer.Clear();

      detectionDataStore.nextDetectionTimeStamp.Clear();
      detectionDataStore.lastMeasuredValue.Clear();

      // As in DoResumeDataProcessing, existing statistical estimates are kept and reused. A new
      // estimate is only requested when none exist.
      if (detectionDataStore.statValEstimates.Count == 0)
      {
        EstimateStatisticalValues = true;
        forAllArrays = true;
      }
    }

    /// <summary>
    /// Only forwards the finished notice on both output ports. The mode and the buffered data stay
    /// unchanged.
    /// </summary>
    protected override void HandleExplorerFinished()
    {
      Ports.GetDataOutPort(EnStreamType.EnSpikeSweeps).SendEvtExplorerFinished();
      Ports.GetDataOutPort(EnStreamType.EnSpikeTimestamps).SendEvtExplorerFinished();
    }

    /// <summary>
    /// Prepares cutouts for the cutout display
    /// </summary>
    /// <param name="spikeCutouts">Cutouts from detection</param>
    /// <returns>Cutouts ready for drawing</returns>
    private Dictionary<int, List<DataSegment<int>>> PostSpikeCutoutForPlotting(Dictionary<int, List<SpikeDetectorBase.SpikeCutout>> spikeCutouts)
    {
      /*
       * For less CPU load, transform the cutouts from the spike detections into a predefined data structure
       */

      Dictionary<int, List<DataSegment<int>>> spikeSegments = new Dictionary<int, List<DataSegment<int>>>();

      // Differs from the cutout handling in SendTimestampsAndCutouts in that channels with no
      // cutouts are left out. An empty result tells SampleFeedback to skip the cutout display.
      if (spikeCutouts != null)
      {
        foreach (int channelID in spikeCutouts.Keys)
        {
          if (mapChannelIdToSegmentId.ContainsKey(channelID) && spikeCutouts[channelID].Count > 0)
          {
            int segmentID = mapChannelIdToSegmentId[channelID];

            spikeSegments[channelID] = new List<DataSegment<int>>();

            foreach (var cutout in spikeCutouts[channelID])
            {
              Dictionary<int, int[]> helper = new Dictionary<int, int[]>();
              helper[channelID] = cutout.Data.ToArray();
              DataSegment<int> segment = new DataSegment<int>(segmentID, cutout.Timestamp, false, helper, 0);
              spikeSegments[channelID].Add(segment);
            }
          }
        }
      }

      return spikeSegments;
    }

    /// <summary>
    /// Does nothing while the instrument window is closed. The cutouts are converted on the calling
    /// thread, and the display update is queued on the UI dispatcher.
    /// </summary>
    private void SampleFeedback(RawDataPacket<int> rawDataPacket, Dictionary<int, List<long>> spikes, Dictionary<int, List<SpikeDetectorBase.SpikeCutout>> cutOutsPerChannel)
    {
      if (this.Settings.IsInstrumentWindowOpen)
      {
        var view = this.UI as OfflineSpikeDetectorUI;
        var cutoutData = this.PostSpikeCutoutForPlotting(cutOutsPerChannel);

        UIAction.BeginInvoke(() =>
          {
            // The view model is read from the view's DataContext, which LoadUI set to
            // spikeDetectorViewModel.
            SpikeTsDisplayViewModel spikeTsDisplayViewModel = ((OfflineSpikeDetectorViewModel)view.DataContext).SpikeTsDisplayViewModel;

            spikeTsDisplayViewModel.AddElectrodeData(rawDataPacket, spikes);

            if (cutoutData.Count > 0)
            {
              ((OfflineSpikeDetectorViewModel)view.DataContext).SpikeCutoutDisplayViewModel.AddCutoutData(cutoutData);
            }
          });
      }
    }

    /// <summary>
    /// Scrolls the time-stamp display and appends spikes during Analyzer runs. For example, with an
    /// Explorer range of 2,000,000 and a packet ending at 5,000,000, the axis becomes 3 to 5. A
    /// packet ending at or before the range leaves the axis as DoResumeDataProcessing set it.
    /// </summary>
    private void BufferedSampleFeedback(RawDataPacket<int> rawDataPacket, Dictionary<int, List<long>> spikes)
    {
      // UI preview feedback
      if (this.Settings.IsInstrumentWindowOpen)
      {
        UIAction.BeginInvoke(() =>
      {
        long maxTimeStamp = rawDataPacket.To;
        if (maxTimeStamp > explorerXAxisRange)
        {
          ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeTsDisplayViewModel.SetXAxisRange((rawDataPacket.To - explorerXAxisRange)/1000000.0, rawDataPacket.To/1000000.0);
        }

        ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeTsDisplayViewModel.AppendSpikeData(spikes);
      });
      }
    }

    /// <summary>
    /// Replaces rather than appends. Both displays are cleared and then refilled with this
    /// detection result, which suits the redraw done by RecalculateAndDrawSpikes.
    /// </summary>
    private void BufferedTimeStampFeedback(Dictionary<int, List<long>> spikeTimeStamps, Dictionary<int, List<SpikeDetectorBase.SpikeCutout>> cutOutsPerChannel)
    {
      // UI preview feedback
      if (this.Settings.IsInstrumentWindowOpen)
      {
        var timeStamps = spikeTimeStamps;
        var cutoutData = this.PostSpikeCutoutForPlotting(cutOutsPerChannel);

        UIAction.BeginInvoke(() =>
        {
          ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeTsDisplayViewModel.ClearSpikeData();
          ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeTsDisplayViewModel.AppendSpikeData(timeStamps);

          ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeCutoutDisplayViewModel.ClearAllData();
          ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeCutoutDisplayViewModel.AddCutoutData(cutoutData);
        });
      }
    }

    /// <summary>
    /// Clears only the displays, and only while the instrument window is open. The packet lists and
    /// the detection state are cleared by its callers where needed.
    /// </summary>
    private void ResetDetectionData()
    {
      if (this.Settings.IsInstrumentWindowOpen)
      {
        UIAction.BeginInvoke(() =>
          {
            ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeTsDisplayViewModel.ClearAllData();
            ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeCutoutDisplayViewModel.ClearAllData();
          });
      }
    }

    /// <see cref="CommonInstruments.CommonSpikeDetector.SpikeDetectorBase.HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs, EnStreamSettingsChangedAction, out bool, bool, Branelor.DeviceTools.DeviceID)"/>
    public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, Branelor.DeviceTools.DeviceID deviceID)
    {
      // Every case leaves notifyOutPort true, so each change is passed on to the output port.
      notifyOutPort = true; // default Behavior

      switch (changedAction)
      {
        case EnStreamSettingsChangedAction.EnPhysicalUnit:
          {
            Branelor.DeviceTools.PhysicalUnitInfoHandler physicalUnitInfoHandler = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler;
            if (physicalUnitInfoHandler != null)
            {
              decimal sampleRate = physicalUnitInfoHandler.GetSampleRate();
              this.UpdateSettingsValuesForSampleRate(sampleRate);
              // When the input reports a voltage range of 0 to 0, the manual threshold limits fall
              // back to -2500000 to 2500000. Otherwise they follow the reported range.
              if (physicalUnitInfoHandler.VoltageRangeMinimumInMicroVolt == 0 && physicalUnitInfoHandler.VoltageRangeMaximumInMicroVolt == 0)
              {
                spikeDetectorViewModel.ManualThresholdMinimum = -2500000;
                spikeDetectorViewModel.ManualThresholdMaximum = 2500000;
              }
              else
              {
                spikeDetectorViewModel.ManualThresholdMinimum = physicalUnitInfoHandler.VoltageRangeMinimumInMicroVolt;
                spikeDetectorViewModel.ManualThresholdMaximum = physicalUnitInfoHandler.VoltageRangeMaximumInMicroVolt;
              }
            }

            this.SetInPortChannelStateMap(args);
            this.CopySettingsToOutPort(args);
            spikeDetectorViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;
            this.SetLayout(isFromDeserialize);
            this.SetSampleRates(args);

            SampledDataStreamSettings settings = (SampledDataStreamSettings)args.StreamSettings;
            // The stream is registered with the progress handler here. EnSetLastStreamSettings
            // removes it again.
            progressHandler.AddStream(settings);
            spikeDetectorViewModel.RefreshGui();

            break;
          }

        case EnStreamSettingsChangedAction.EnChannelState:
          {
            // A count of threshold settings that differs from the number of arrays in the layout
            // triggers a new threshold calculation from the statistics.
            if (args.StreamSettings.MeaLayout != null && SpikeDetectorSettings.Count != args.StreamSettings.MeaLayout.GetNumberOfArrays())
            {
              this.CalcAbsolutThresholdsFromStatistics(true, true);
            }

            // Expects at least one input stream with the same GUID. Only the first match is
            // updated, and indexing an empty result throws.
            List<StreamSettings> rawDataStreamSettingsList = this.Ports.GetDataInPort(EnStreamType.EnRawData).InPortStreamSettings.FindAll(streamSettings =>
                                                    streamSettings.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
            if (args.StreamSettings.ChannelStateMap == null)
            {
              rawDataStreamSettingsList[0].ChannelStateMap = null;
            }
            else
            {
              rawDataStreamSettingsList[0].ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
              // The input copy keeps the selection from the incoming map.
              rawDataStreamSettingsList[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
            }

            this.SetInPortMeaLayout(args);
            this.MakeInfoFromChannelStateMap();
            this.SetInPortSampledStreamSettings(args);
            this.CopySettingsToOutPort(args);
            spikeDetectorViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;
            this.SetLayout(isFromDeserialize);

            break;
          }

        case EnStreamSettingsChangedAction.EnLayout:
          {
            // A layout of null means the input no longer has electrodes. The displays, the sliding
            // packet list and the statistics buffer are all cleared.
            if (args.StreamSettings.MeaLayout == null)
            {
              this.ResetDetectionData();
              rawDataPackets.Clear();
              rawDataPacketBuffer.Clear();
            }

            this.SetInPortChannelStateMap(args);
            this.SetInPortMeaLayout(args);
            this.SetInPortSampledStreamSettings(args);
            this.MakeInfoFromChannelStateMap();
            this.CopySettingsToOutPort(args);
            spikeDetectorViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;
            this.SetLayout(isFromDeserialize);

            Branelor.DeviceTools.PhysicalUnitInfoHandler physicalUnitInfoHandler = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler;
            if (physicalUnitInfoHandler != null)
            {
              decimal sampleRate = physicalUnitInfoHandler.GetSampleRate();
              this.UpdateSettingsValuesForSampleRate(sampleRate);
            }

            this.SetSampleRates(args);
            // The progress handler is told whether this stream reports progress.
            progressHandler.UpdateDoesNotSendProgress(args.StreamSettings.StreamID, args.StreamSettings.DoesNotSendProgress);

            break;
          }
        case EnStreamSettingsChangedAction.EnSetLastStreamSettings:
          // Both output ports lose their channel map and layout, and the stream stops being
          // tracked for progress.
          DataOutPort dataOutPort = Ports.GetDataOutPort(EnStreamType.EnSpikeSweeps);
          dataOutPort.OutPortStreamSettings.ChannelStateMap = null;
          dataOutPort.OutPortStreamSettings.MeaLayout = null;

          DataOutPort timestampDataOutPort = Ports.GetDataOutPort(EnStreamType.EnSpikeTimestamps);
          timestampDataOutPort.OutPortStreamSettings.ChannelStateMap = null;
          timestampDataOutPort.OutPortStreamSettings.MeaLayout = null;

          progressHandler.RemoveStream(args.StreamSettings.StreamID);

          break;
        case EnStreamSettingsChangedAction.EnMultiwellUpdated: // since layouts of child and paren instruments can deviate
          {
            this.SetInPortChannelStateMap(args);
            DataOutPort spikeSweepsOutPort = Ports.GetDataOutPort(EnStreamType.EnSpikeSweeps);
            DataOutPort spikeTimestampsOutPort = Ports.GetDataOutPort(EnStreamType.EnSpikeTimestamps);
            if (args.StreamSettings.ChannelStateMap == null)
            {
              spikeSweepsOutPort.OutPortStreamSettings.ChannelStateMap = null;
              spikeTimestampsOutPort.OutPortStreamSettings.ChannelStateMap = null;
            }
            else
            {
              // Each output port gets its own copy of the map, so changing one port's map leaves
              // the other unchanged.
              spikeSweepsOutPort.OutPortStreamSettings.ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
              spikeTimestampsOutPort.OutPortStreamSettings.ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
            }

            this.SetLayout(isFromDeserialize);
            // Redraws spikes with the new channel map. This only has an effect in Explorer mode
            // with a buffered packet.
            this.RecalculateAndDrawSpikes();
            break;
          }
        case EnStreamSettingsChangedAction.EnSampleInterval:
          {
            this.SetInPortSampledStreamSettings(args);
            this.CopySettingsToOutPort(args);

            SampledDataStreamSettings settings = (SampledDataStreamSettings)args.StreamSettings;
            // Unlike the other cases, this one reads the sample rate without a null check on the
            // handler.
            decimal sampleRate = settings.PhysicalUnitInfoHandler.GetSampleRate();
            this.UpdateSettingsValuesForSampleRate(sampleRate);

            this.SetSampleRates(args);

            this.MakeInfoFromChannelStateMap();
            break;
          }

        case EnStreamSettingsChangedAction.EnReset:
          {
            DataInPort rawDataInPort = this.Ports.GetDataInPort(EnStreamType.EnRawData);
            // Like EnChannelState, this expects a matching input stream and updates only the first
            // one.
            StreamSettings rawDataStreamSettingsList = rawDataInPort.InPortStreamSettings.FindAll(settings =>
                                                    settings.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid))[0];

            rawDataStreamSettingsList.SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;

            // The selected array index is applied in the same way to the input stream, both output
            // streams, the base class and the view model.
            this.Ports.GetDataOutPort(EnStreamType.EnSpikeSweeps).OutPortStreamSettings.SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
            this.Ports.GetDataOutPort(EnStreamType.EnSpikeTimestamps).OutPortStreamSettings.SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
            this.SetSelectedElectrodeArray(args.StreamSettings.SelectedArrayIndex);
            spikeDetectorViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;

            this.SetLayout(isFromDeserialize);
            spikeDetectorViewModel.RefreshGui();
            // After the array changes, a new statistics measurement is requested for the current
            // array only.
            spikeDetectorViewModel.RemeasureStatistics(false);
            break;
          }
        // These actions are accepted and need no handling here.
        case EnStreamSettingsChangedAction.EnUnsolicitedData: break;
        case EnStreamSettingsChangedAction.EnDataValidityChange: break;
        case EnStreamSettingsChangedAction.EnTemperatureValidityState: break;
        case EnStreamSettingsChangedAction.EnMarkerColor: break;
        case EnStreamSettingsChangedAction.EnMarkerLabel: break;
        case EnStreamSettingsChangedAction.EnMarkerRemoved: break;
        case EnStreamSettingsChangedAction.EnMarkerFixPosition: break;
        default: break;
      }
    }

    /// <summary>
    /// Passes the input sample rate and the ADC conversion factor, divided by 1,000,000, to the
    /// time-stamp display. Nothing changes when the input has no physical unit information.
    /// </summary>
    private void SetSampleRates(StreamSettingsChangedEventArgs args)
    {
      Branelor.DeviceTools.PhysicalUnitInfoHandler physicalUnitInfoHandler = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler;

      if (physicalUnitInfoHandler != null)
      {
        ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeTsDisplayViewModel.ElectrodeSampleRate = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate();
        ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeTsDisplayViewModel.ElectrodeAdcStepFactor = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetConversionFactor()/1000000;
      }
    }

    /// <see cref="CommonInstruments.CommonSpikeDetector.SpikeDetectorBase.RemeasureStatisticalValues(bool)"/>
    public override void RemeasureStatisticalValues(bool doForAllArrays)
    {
      // In Analyzer mode the window start is cleared, and DoContinuousWork restarts it at the next
      // packet. In any other mode the window starts at the last Explorer axis offset.
      switch (offlineSpikeDetectorMode)
      {
        case SpikeDetectorMode.Analyzer:
          tsBeginStatEstimation = null;
          break;
        default:
          tsBeginStatEstimation = this.explorerXAxisOffset;
          break;
      }

      EstimateStatisticalValues = true;
      // The flag and the array scope are read by the detection paths. The next packet triggers the
      // estimation.
      forAllArrays = doForAllArrays;
    }

    /// <summary>
    /// Updates the display layout.
    /// </summary>
    /// <param name="displayLayout"></param>
    protected override void UpdateDisplayLayoutTo(DisplayElectrodeArrayLayout displayLayout, string arrayName)
    {
      SpikeTsDisplayViewModel spikeTsDisplayViewModel = ((OfflineSpikeDetectorViewModel)this.spikeDetectorViewModel).SpikeTsDisplayViewModel;
      SpikeCutoutDisplayViewModel spikeCutoutDisplayViewModel = ((OfflineSpikeDetectorViewModel)this.spikeDetectorViewModel).SpikeCutoutDisplayViewModel;

      // Only the first input port's first stream settings supply the sample rate and conversion
      // factor for both displays.
      var dataInPorts = this.Ports.GetDataInPorts();
      var dataInPort = dataInPorts[0];
      if (dataInPort.InPortStreamSettings.Count > 0)
      {
        SampledDataStreamSettings setttings = (SampledDataStreamSettings)dataInPort.InPortStreamSettings[0];
        if (setttings.PhysicalUnitInfoHandler != null)
        {
          spikeTsDisplayViewModel.ElectrodeSampleRate = setttings.PhysicalUnitInfoHandler.GetSampleRate();
          spikeCutoutDisplayViewModel.ElectrodeSampleRate = setttings.PhysicalUnitInfoHandler.GetSampleRate();

          spikeTsDisplayViewModel.ElectrodeAdcStepFactor = setttings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;
          spikeCutoutDisplayViewModel.ElectrodeAdcStepFactor = setttings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;
        }
      }

      ((OfflineSpikeDetectorViewModel)this.spikeDetectorViewModel).SetLayout(displayLayout);
      ((OfflineSpikeDetectorViewModel)this.spikeDetectorViewModel).SpikeCutoutDisplayViewModel.SetLayout(displayLayout, ((OfflineSpikeDetectorViewModel)this.spikeDetectorViewModel).SelectedArray, 1000);
      ((OfflineSpikeDetectorViewModel)this.spikeDetectorViewModel).SetThresholds();
      ((OfflineSpikeDetectorViewModel)this.spikeDetectorViewModel).ThresholdDetectionStatusChanged();
      // After a layout change, existing trace data is cleared from the time-stamp display.
      spikeTsDisplayViewModel.ClearAllData();
    }

    /// <summary>
    /// Recalculates and draws spikes to timestamp and cutout displays.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    public override void RecalculateAndDrawSpikes()
    {
      // Only the Explorer path keeps a standalone packet to re-detect. In Analyzer mode the call
      // does nothing.
      if (offlineSpikeDetectorMode == SpikeDetectorMode.Explorer)
      {
        if (rawDataPackets.Count == 0)
        {
          return;
        }

        // The detection state is reset for each channel of the buffered packet, so detection runs
        // as if the packet were seen for the first time.
        this.detectionDataStore.nextDetectionTimeStamp.Clear();
        this.detectionDataStore.lastMeasuredValue.Clear();

        foreach (int channelId in rawDataPackets[0].Data.Keys)
        {
          detectionDataStore.nextDetectionTimeStamp[channelId] = 0L;
          detectionDataStore.lastMeasuredValue[channelId] = null;
        }
        Dictionary<int, List<long>> spikes;
        Dictionary<int, List<SpikeDetectorBase.SpikeCutout>> cutouts;
        this.DetectSpikes(0, out spikes, out cutouts);

        // The previous spikes and cutouts on screen are replaced by the result of this new
        // detection.
        this.BufferedTimeStampFeedback(spikes, cutouts);
      }
    }

    /// <summary>
    /// Sets settings to its backing field.
    /// </summary>
    public override void UpdateSpikeDetectorSettings()
    {
      // When idle, only the channel information is rebuilt. During a run, an EnSampleInterval
      // settings change is sent from the sweeps output port to trigger the downstream updates.
      if (((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).IsDataAcquisitionRunning == false)
      {
        this.MakeInfoFromChannelStateMap();
      }
      else
      {
        // trigger recalculations / redisplay / etc.
        DataOutPort dataOutPort = Ports.GetDataOutPort(EnStreamType.EnSpikeSweeps);
        StreamSettingsChangedEventArgs args = new StreamSettingsChangedEventArgs(dataOutPort.OutPortStreamSettings, dataOutPort, EnStreamSettingsChangedAction.EnSampleInterval);
        args.SourcePort.SendEvtStreamSettingsChanged(args);
      }

      // The cutout display spans pre-trigger plus post-trigger divided by 1000. For example, 1000
      // and 2000 give an axis from 0 to 3.
      decimal msPreAndPostTrigger = (spikeDetectorViewModel.PreTrigger + spikeDetectorViewModel.PostTrigger) / 1000.0M;
      ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeCutoutDisplayViewModel.SetXAxisRange(0, (double)msPreAndPostTrigger);
    }

    protected override void HandleEvtExplorerXAxisPosition(ExplorerXAxisPositionEventArgs evtExplorerXAxisPosition)
    {
      // These values are stored for later use: the range sets the display axis in
      // DoResumeDataProcessing and BufferedSampleFeedback, and the offset starts the statistics
      // window in RemeasureStatisticalValues outside Analyzer mode.
      explorerXAxisOffset = evtExplorerXAxisPosition.Offset;
      explorerXAxisRange = evtExplorerXAxisPosition.Range;
      // The axis position is forwarded unchanged on both output ports.
      Ports.GetDataOutPort(EnStreamType.EnSpikeSweeps).SendEvtExplorerXAxisPosition(evtExplorerXAxisPosition);
      Ports.GetDataOutPort(EnStreamType.EnSpikeTimestamps).SendEvtExplorerXAxisPosition(evtExplorerXAxisPosition);
    }
  }
}
