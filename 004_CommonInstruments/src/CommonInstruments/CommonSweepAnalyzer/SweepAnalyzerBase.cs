/*
 * Evaluates the regions of interest of each channel in every incoming sweep and keeps the values
 * for export. Incoming data reaches DoContinuousWork, which hands each sweep segment to
 * AnalyzeAndPlotData; that derives the sample interval and µV factor from the in-port's stream
 * settings, and AnalyzeSweep then stores one SweepRoiValues result per channel and sweep in
 * resultsPerChannel. DoStartDataProcessing clears those results and disables the view model, and
 * DoStopDataProcessing enables it again. The view model's export event opens a save dialog that
 * leads to WriteResults.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using BranelorDisplayControls.Common;
using CaldaNor;
using GalteLio.Parameter;
using Microsoft.Win32;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;

namespace CommonInstruments.CommonSweepAnalyzer
{
    /// <summary>
    /// Base of the sweep analyzers: evaluates the regions of interest of each channel (from <see cref="SweepAnalyzerSettings"/>'s
    /// <see cref="RoiMap"/>) in every sweep it receives and exports the values per sweep.
    /// </summary>
    public abstract class SweepAnalyzerBase : DataProcessingInstrument
    {
        /// <summary>
        /// Created in the constructor, which also subscribes to its export and ROI-count events.
        /// </summary>
        protected SweepAnalyzerViewModel sweepAnalyzerViewModel;

        /// <summary> Values per channel (hardware ID) and sweep: sweep time stamp and the values of each ROI. </summary>
        protected readonly Dictionary<int, List<Tuple<long, List<Dictionary<EnSweepAnalyzerParameter, double>>>>> resultsPerChannel =
            new Dictionary<int, List<Tuple<long, List<Dictionary<EnSweepAnalyzerParameter, double>>>>>();

        /// <summary>
        /// Starts in the user's documents folder and moves to the folder of each file saved, so the
        /// next export dialog opens there.
        /// </summary>
        private string exportDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        public SweepAnalyzerSettings SweepAnalyzerSettings
        {
            // The constructor and this setter store a SweepAnalyzerSettings in Settings, which
            // this cast relies on.
            get { return (SweepAnalyzerSettings)Settings; }
            set { Settings = value; }
        }

        /// <summary> The ROIs per hardware ID of an array. </summary>
        public abstract Dictionary<int, List<Roi>> GetRois(int arrayIndex);

        protected SweepAnalyzerBase()
        {
            Settings = new SweepAnalyzerSettings();
            InitializeStreams();
            sweepAnalyzerViewModel = new SweepAnalyzerViewModel(this);
            sweepAnalyzerViewModel.EvtExportResults += ExportResults;
            // The lambda reads SweepAnalyzerSettings when the event fires, so it acts on settings
            // that SetSettingsFromXmlString has swapped in later.
            sweepAnalyzerViewModel.EvtNumberOfRoisChanged += numberOfRois => SweepAnalyzerSettings.AddOrRemoveRois(numberOfRois);
        }

        protected void InitializeStreams()
        {
            // The single Sweep in-port, which GetInPortStreamSettings looks up.
            AddDataInPort(new SampledDataStreamSettings(EnStreamType.Sweep, EnStreamSpecificType.Sweeps, "Sweeps", true) { InfoStream = new InfoStreamSegment() });
        }

        protected StreamSettings GetInPortStreamSettings()
        {
            DataInPort inPort = Ports.GetDataInPort(EnStreamType.Sweep);
            // Null when there is no port or no stream attached yet; only the first attached stream
            // is used.
            return inPort != null && inPort.InPortStreamSettings.Count > 0 ? inPort.InPortStreamSettings[0] : null;
        }

        /// <summary>
        /// Evaluates the ROIs of every channel of the sweep and keeps the values.
        /// </summary>
        protected void AnalyzeAndPlotData(DataSegment<int> dataSegment)
        {
            var streamSettings = GetInPortStreamSettings() as SampledDataStreamSettings;
            PhysicalUnitInfoHandler unitInfo = streamSettings?.PhysicalUnitInfoHandler;
            decimal sampleRate = unitInfo?.GetSampleRate() ?? 0;
            // Sample interval in ns: 20000 Hz gives 1e9 / 20000 = 50000 ns. Without unit info, or
            // with a rate of 0, it falls back to 50000 ns.
            long tick = sampleRate > 0 ? (long)(1e9m / sampleRate) : 50000;
            double microVoltsPerStep = SweepRoiValues.MicroVoltsPerStep(unitInfo);

            // Without stream settings the ROIs of array 0 are used.
            AnalyzeSweep(dataSegment, GetRois(streamSettings?.SelectedArrayIndex ?? 0), tick, microVoltsPerStep);
        }

        protected void AnalyzeSweep(DataSegment<int> dataSegment, Dictionary<int, List<Roi>> rois, long tickInNanoSeconds, double microVoltsPerStep)
        {
            foreach (var channel in dataSegment.Segments)
            {
                // Channels without ROIs, or every channel when there is no ROI map, are skipped
                // and get no entry in the results.
                if (rois == null || !rois.TryGetValue(channel.Key, out List<Roi> channelRois))
                {
                    continue;
                }

                if (!resultsPerChannel.TryGetValue(channel.Key, out var results))
                {
                    results = new List<Tuple<long, List<Dictionary<EnSweepAnalyzerParameter, double>>>>();
                    resultsPerChannel[channel.Key] = results;
                }
                // One entry per sweep is appended in arrival order; the export numbers sweeps by
                // their position in this list.
                results.Add(Tuple.Create(dataSegment.TimeStamp, SweepRoiValues.Compute(channel.Value, tickInNanoSeconds, microVoltsPerStep, channelRois)));
            }
        }

        private void ExportResults(SweepExportEventArgs e)
        {
            var saveFileDialog = new SaveFileDialog
            {
                DefaultExt = ".txt",
                Filter = "Sweep Analyzer ASCII Export (*.txt)|*.txt|All files (*.*)|*.*",
                InitialDirectory = exportDataDirectory
            };
            // ShowDialog returns a nullable bool, so cancelling or closing the dialog writes
            // nothing and keeps the previous directory.
            if (saveFileDialog.ShowDialog() == true)
            {
                exportDataDirectory = Path.GetDirectoryName(saveFileDialog.FileName);
                WriteResults(saveFileDialog.FileName, e);
            }
        }

        /// <summary>
        /// Writes the values per sweep of the chosen channels and parameters as tab separated text: one line per channel, sweep and ROI.
        /// </summary>
        public void WriteResults(string fileName, SweepExportEventArgs e)
        {
            // With All or no selection, every channel that has results is written in ascending ID
            // order; otherwise the selected channels are written in their given order, with Item1
            // as the hardware ID.
            IEnumerable<int> channels = e.All || e.SelectedChannels == null ? resultsPerChannel.Keys.OrderBy(id => id) : e.SelectedChannels.Select(c => c.Item1);
            var sb = new StringBuilder();
            sb.AppendLine("SolneNor Sweep Analyzer ASCII Export");
            sb.AppendLine("Channel\tSweep\tt [s]\tROI\t" + string.Join("\t", e.SelectedSweepAnalyzerParameters));
            foreach (int hwId in channels)
            {
                // Selected channels that have no results are left out.
                if (!resultsPerChannel.TryGetValue(hwId, out var results))
                {
                    continue;
                }
                for (int sweep = 0; sweep < results.Count; sweep++)
                {
                    for (int roi = 0; roi < results[sweep].Item2.Count; roi++)
                    {
                        var values = results[sweep].Item2[roi];
                        // The time stamp divided by 1e6 is printed with six decimals in invariant
                        // culture, so 2500000 becomes "2.500000" with a dot separator in every
                        // locale.
                        sb.Append(hwId + "\t" + (sweep + 1) + "\t" + (results[sweep].Item1 / 1e6).ToString("F6", CultureInfo.InvariantCulture) + "\t" + (roi + 1));
                        foreach (EnSweepAnalyzerParameter parameter in e.SelectedSweepAnalyzerParameters)
                        {
                            // A missing parameter, such as from a ROI outside the sweep (empty
                            // values) or a paired pulse value in ROI 1, leaves an empty field so
                            // the columns stay aligned.
                            sb.Append("\t" + (values.TryGetValue(parameter, out double value) ? value.ToString("G6", CultureInfo.InvariantCulture) : string.Empty));
                        }
                        sb.AppendLine();
                    }
                }
            }
            // An existing file is overwritten.
            File.WriteAllText(fileName, sb.ToString());
        }

        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles)
        {
            XElement el = XElement.Parse(xmlSettingsNodeString);
            // The settings XML is taken from the first child node of the element passed in.
            ResultTuple result = SweepAnalyzerSettings.FromXmlString(el.FirstNode.ToString(), out SweepAnalyzerSettings settings);
            if (result.IsOK())
            {
                // Only on success are the settings replaced and the user-defined name copied to
                // both the instrument and the view model.
                SweepAnalyzerSettings = settings;
                UserDefinedInstrumentName = settings.UserDefinedName;
                sweepAnalyzerViewModel.UserDefinedInstrumentName = settings.UserDefinedName;
            }
            return result;
        }

        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            // This instrument never asks for its out-port to be notified.
            notifyOutPort = false;
            switch (changedAction)
            {
                case EnStreamSettingsChangedAction.Added:
                    progressHandler.AddStream(args.StreamSettings);
                    break;
                case EnStreamSettingsChangedAction.Attached:
                    progressHandler.UpdateDoesNotSendProgress(args.StreamSettings.StreamID, args.StreamSettings.DoesNotSendProgress);
                    break;
                case EnStreamSettingsChangedAction.Removed:
                    progressHandler.RemoveStream(args.StreamSettings.StreamID);
                    // A removed stream returns here and does not reach the layout update below.
                    return;
            }
            MeaLayout layout = args.StreamSettings?.MeaLayout;
            // Without a layout or any ROIs the view model's layout is left as it is.
            if (layout == null || !SweepAnalyzerSettings.RoiDictionary.Any())
            {
                return;
            }

            int arrayIndex = args.StreamSettings.SelectedArrayIndex;
            sweepAnalyzerViewModel.SetLayout(true, arrayIndex, layout.MeaName, GetRois(arrayIndex), layout);
        }

        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            // Results are cleared at every start, so an export holds only the current or last run.
            resultsPerChannel.Clear();
            // The view model is disabled while processing runs and enabled again in
            // DoStopDataProcessing.
            sweepAnalyzerViewModel.IsEnabled = false;
            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoStopDataProcessing()
        {
            sweepAnalyzerViewModel.IsEnabled = true;
            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoSuspendDataProcessing()
        {
            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
        {
            return ResultTuple.CreateOkTuple();
        }

        protected override void DoContinuousWork(DataEventArgs dataEventArgs)
        {
            if (dataEventArgs is StopPacketEventsArgs)
            {
                // A stop packet marks the in-port stream as finished in the progress handler.
                progressHandler.SetStreamFinished(GetInPortStreamSettings().StreamID);
            }
            else if (dataEventArgs is DataSegmentEventArgs segmentArgs)
            {
                AnalyzeAndPlotData(segmentArgs.Segment);
            }
            else if (dataEventArgs is DataSweepsEventArgs sweepsArgs)
            {
                // All sweeps of the batch are flattened and analyzed one after another.
                foreach (DataSegment<int> segment in sweepsArgs.Sweeps.Values.SelectMany(s => s))
                {
                    AnalyzeAndPlotData(segment);
                }
            }
        }

        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            // Keeps the name shown by the view model in step with the instrument's name.
            sweepAnalyzerViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
        }
    }
}
