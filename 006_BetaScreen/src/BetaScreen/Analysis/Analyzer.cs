/*
 * Routes raw multichannel data through per-channel spike detection, burst detection and running
 * statistics for one analysis configuration. AddData feeds each channel's SpikeDetector. Its spike
 * events go to the Statistician and to that channel's BurstAnalyzer, whose events go back to the
 * Statistician and update a per-channel progress table. Progress is only reported once the slowest
 * channel has reached a timestamp. The expected order is AddChannel, StartAnalysis,
 * StartExperiment, then AddData and AddMeasurementInfo for each measurement, then StopExperiment
 * or Finish. The doingAnalysis and doingExperiment flags decide which forwarding, statistics and
 * ROI steps run.
 */
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BetaScreen.Analysis
{
    public class Analyzer
    {
        public event Action<ProgressEventArgs> EvtProgress;
        public event Action<SpikeDetector.AnalysisEventArgs> EvtNewSpikes;
        public event Action<SpikeDetector.ThresholdEventArgs> EvtNewThresholds;
        public event Action<BurstAnalyzer.AnalysisEventArgs> EvtNewBursts;
        public event Action<Statistician.ResultsEventArgs> EvtResults;
        /// <summary>
        /// Supplies the spike detector, burst analyzer and statistics settings, plus the ID stamped
        /// onto the statistician and every progress event.
        /// </summary>
        public PropertyAnalysis Settings { private set; get; }
        /// <summary>
        /// Read-only view of the measurement intervals recorded by AddMeasurementInfo;
        /// StartExperiment clears the underlying list.
        /// </summary>
        public IReadOnlyList<Interval> ROIs => rois;
        /// <summary>
        /// Holds one ResultsChannel per added channel; the detector, burst analyzer and
        /// statistician of a channel are all given that same ResultsChannel object.
        /// </summary>
        public Results Results { private set; get; }

        /* *********************************************************************************************** */
        /* *** DATA */
        /* ****************************************************************************** */
        private readonly object sync = new Object();
        private int myWorkingThreadID = -1;
        /// <summary>
        /// Set by StartAnalysis and cleared by Finish; while false, the event handlers skip
        /// statistics and preview events, but burst detection and progress reporting still run.
        /// </summary>
        private bool doingAnalysis = false;
        /// <summary>
        /// Set by StartExperiment and cleared by StopExperiment; AddMeasurementInfo does nothing
        /// while it is false.
        /// </summary>
        private bool doingExperiment = false;
        private List<Interval> rois = new List<Interval>();

        /// <summary>
        /// Replaced by SetInputStreamInfo; StartAnalysis copies each channel's Tick and
        /// ConversionFactor from it into the detector settings.
        /// </summary>
        private InfoStreamAnalog inputStreamInfoAnalog;

        // Keys: IDs
        private Dictionary<int, SpikeDetector> spikeDetectorsPerChannel;
        private Dictionary<int, BurstAnalyzer> burstAnalyzersPerChannel;
        /// <summary>
        /// Last unfinished burst reported by each channel's burst analyzer; it is null until one is
        /// reported and is reset by StartAnalysis. AddMeasurementInfo hands it to the statistician
        /// at each measurement boundary.
        /// </summary>
        private Dictionary<int, Burst> currentlyDevelopingBurstsPerChannel;
        private Statistician statistician;
        /// <summary>
        /// Latest AnalysTo timestamp per channel, with -1 meaning that channel has not reported
        /// yet; progressInfo holds the minimum over all channels.
        /// </summary>
        private Dictionary<int, long> progressInfoPerChannel;
        private long progressInfo;

        /* *************************************************************************************************** */
        /* ***** CONSTRUCTOR ************************************************************************************ */
        /* *************************************************************************************************** */
        public Analyzer(PropertyAnalysis settings)
        {
            this.Settings = settings;
            Results = new Results();
            inputStreamInfoAnalog = new InfoStreamAnalog();

            spikeDetectorsPerChannel = new Dictionary<int, SpikeDetector>();
            burstAnalyzersPerChannel = new Dictionary<int, BurstAnalyzer>();
            currentlyDevelopingBurstsPerChannel = new Dictionary<int, Burst>();

            progressInfoPerChannel = new Dictionary<int, long>();
            progressInfo = 0;

            // One statistician serves every channel; it writes into Results.MetaPerMeasurement,
            // and its results are relayed through EvtResults.
            statistician = new Statistician(Settings.Statistics, Results.MetaPerMeasurement);
            statistician.ID = Settings.ID;
            statistician.EvtResult += Statistician_EvtResult;
        }

        /* *********************************************************************************************** */
        /* *** PUBLIC FUNCTIONS */
        /* ********************* */
        public void AddChannel(int id)
        {
            // A duplicate id is ignored, so calling AddChannel twice for a channel leaves the
            // existing detectors and results in place.
            if(Results.Channels.ContainsKey(id) == false)
            {
                // 1. Create corresponding ResultsChannel
                Results.Channels.Add(id, new ResultsChannel(id));

                // 2. Create corresponding detectors and ensure connections between them
                //    for the production analysis
                {
                    // The spike detector and burst analyzer both write into the same
                    // ResultsChannel; they are linked only through D_EvtAnalysis, which passes
                    // spikes on to the burst analyzer.
                    SpikeDetector sd = new SpikeDetector(id, Settings.SpikeDetector, Results.Channels[id]);
                    sd.EvtAnalysis += D_EvtAnalysis;
                    sd.EvtThresholds += SpikeDetector_EvtThresholds;
                    spikeDetectorsPerChannel.Add(id, sd);
                    BurstAnalyzer ba = new BurstAnalyzer(id, Settings.BurstAnalyzer, Results.Channels[id]);
                    ba.EvtAnalysis += BurstAnalyzer_EvtAnalysis;
                    burstAnalyzersPerChannel.Add(id, ba);
                    // A null entry is added so the handlers and AddMeasurementInfo can index this
                    // channel before any burst has been reported.
                    currentlyDevelopingBurstsPerChannel.Add(id, null);
                }

                // 3. Create new statistician in statistics reporting
                statistician.AddChannel(id, Results.Channels[id]);

                // Starting at -1 keeps the minimum in BurstAnalyzer_EvtAnalysis below any real
                // timestamp, so no progress is reported until this channel reports.
                progressInfoPerChannel.Add(id, -1);
            }
            else
            {
                // Channel already exists, nothing to be done
            }
        }

        // The Auto detector sends new spikes
        private void D_EvtAnalysis(SpikeDetector.AnalysisEventArgs e)
        {
            // Statistics and preview events depend on doingAnalysis, but the spikes go to the
            // burst analyzer in every case, including null or empty lists, so its analysis time
            // still advances to AnalysisTo.
            if (doingAnalysis)
            {
                // A. Calculations of statistics on the go
                if((e.NewSpikes != null) && (e.NewSpikes.Count > 0))
                {
                    statistician.AddSpikes(e.ID, e.NewSpikes);
                }

                // B. Send Spikes for the preview graph
                EvtNewSpikes?.Invoke(e);
            }
    
            // C. Perform burst detection
            burstAnalyzersPerChannel[e.ID].AddSpikes(e.NewSpikes, e.AnalysisTo);            
        }

        /// <summary>
        /// Threshold updates are forwarded whatever the analysis state.
        /// </summary>
        private void SpikeDetector_EvtThresholds(SpikeDetector.ThresholdEventArgs e)
        {
            EvtNewThresholds?.Invoke(e);
        }

        // The burst detector sends new bursts and the time up to which analysis has been finished
        private void BurstAnalyzer_EvtAnalysis(BurstAnalyzer.AnalysisEventArgs e)
        {
            // The developing burst is stored even when there are no completed bursts, so
            // AddMeasurementInfo always sees the latest one.
            if (doingAnalysis)
            {
                // A. Calculations of statistics on the go
                currentlyDevelopingBurstsPerChannel[e.ID] = e.DeveloppingBurst;
                if (e.Bursts != null && e.Bursts.Count > 0)
                {
                    statistician.AddBursts(e.ID, e.Bursts, e.DeveloppingBurst);
                }

                // B. Send Bursts for the preview graph
                EvtNewBursts?.Invoke(e);
            }

            // C. Send progress information (for progress bar and finishing analysis)
            lock (sync)
            {
                // Progress is the minimum over all channels. Example: channels 1 and 2 at 5000 and
                // -1, and channel 1 reports 5000: the minimum is -1, which is below 5000, so the
                // handler returns. When channel 2 then reports 5000, the minimum is 5000 and
                // progress is raised.
                progressInfoPerChannel[e.ID] = e.AnalysTo;
                progressInfo = e.AnalysTo;
                foreach(var p in progressInfoPerChannel.Values)
                {
                    if (p < progressInfo) progressInfo = p;
                }
            }

            // Only the event that brings the slowest channel up to its own timestamp gets past
            // this point; a channel that is ahead of the others returns here.
            if (progressInfo < e.AnalysTo) return; // Not finished
            // Outside an analysis run, progress is still reported through EvtProgress, but it is
            // not passed to the statistician.
            if(doingAnalysis) statistician.SetProgress(e.AnalysTo);
            EvtProgress?.Invoke(new ProgressEventArgs(Settings.ID, e.AnalysTo));
        }

        /// <summary>
        /// Call this function to empty the dictionaries
        /// in SpikeDetectorPerChannel and BurstAnalyzerPerChannel,
        /// namely in order to add new channels.
        /// </summary>
        public void RemoveChannels()
        {
            // All per-channel state is cleared, together with the statistician's channels, so
            // AddChannel can build a new set from scratch.
            Results.Channels.Clear();

            // Handlers are removed so that detectors dropped from the dictionaries can no longer
            // call back into this analyzer.
            foreach (var sd in spikeDetectorsPerChannel.Values)
            {
                sd.EvtAnalysis -= D_EvtAnalysis;
                sd.EvtThresholds -= SpikeDetector_EvtThresholds;
            }
            spikeDetectorsPerChannel.Clear();

            foreach(var ba in burstAnalyzersPerChannel.Values)
            {
                ba.EvtAnalysis -= BurstAnalyzer_EvtAnalysis;
            }
            burstAnalyzersPerChannel.Clear();
            currentlyDevelopingBurstsPerChannel.Clear();

            statistician.RemoveChannels();

            progressInfoPerChannel.Clear();
        }

        public void SetInputStreamInfo(InfoStreamAnalog infoStreamAnalog)
        {
            inputStreamInfoAnalog = infoStreamAnalog;
        }

        public void StartAnalysis()
        {
            // A second call while analysis is running is ignored, so the progress table and
            // detector settings are not reset partway through a run.
            if (doingAnalysis == true) return;

            // Initialize
            lock(sync)
            {
                // The keys are copied first because values are assigned while enumerating.
                foreach (int id in progressInfoPerChannel.Keys.ToList())
                {
                    progressInfoPerChannel[id] = -1;
                }
            }

            foreach (var e in spikeDetectorsPerChannel.Values)
            {
                // Only channels listed in the input stream info get a new Tick and
                // ConversionFactor; the others keep whatever their settings already hold.
                if(inputStreamInfoAnalog.Entities.Contains(e.ID))
                {
                    e.Settings.Tick = ((InfoBaseAnalog)inputStreamInfoAnalog.Entities.GetItem(e.ID)).Tick;
                    e.Settings.ConversionFactor = inputStreamInfoAnalog.Entities.GetItem(e.ID).ConversionFactor;
                }

                e.StartAnalysis();
            }
            foreach (var ba in burstAnalyzersPerChannel.Values)
            {
                ba.StartAnalysis();
            }

            // Developing bursts from an earlier run are dropped so they do not leak into the new
            // run's statistics.
            foreach(int id in currentlyDevelopingBurstsPerChannel.Keys.ToList())
            {
                currentlyDevelopingBurstsPerChannel[id] = null;
            }

            doingAnalysis = true;
        }

        public void StartExperiment()
        {
            // An experiment can only start inside a running analysis, and a second start is
            // ignored.
            if (doingAnalysis == false) return;
            if (doingExperiment == true) return;

            if (doingAnalysis)
            {
                // Initialize
                rois.Clear();
            }

            foreach (var d in spikeDetectorsPerChannel.Values)
            {
                d.StartExperiment();
            }
            foreach (var ba in burstAnalyzersPerChannel.Values)
            {
                ba.StartExperiment();
            }
            // Statistics restart at each experiment, after the detectors and analyzers have
            // started their own experiment.
            statistician.Reset();

            doingExperiment = true;
        }

        public void StopExperiment()
        {
            // Without a running experiment this does nothing, so Finish can call it
            // unconditionally through its own check.
            if (doingExperiment == false) return;

            foreach (var d in spikeDetectorsPerChannel.Values)
            {
                d.FinishExperiment();
            }
            foreach (var ba in burstAnalyzersPerChannel.Values)
            {
                ba.FinishExperiment();
            }
            statistician.FinishExperiment();

            doingExperiment = false;
        }

        /// <summary>
        /// Iterates over the channels that have a detector, so data for channels that were never
        /// added is ignored.
        /// </summary>
        public void AddData(Branelor.DataStream.RawDataPacket<int> rawDataPacket)
        {
            // One auto detector per channel
            foreach (var id in spikeDetectorsPerChannel.Keys)
            {
                // A channel missing from this packet is skipped; its detector only receives data
                // from later packets that contain it.
                if (rawDataPacket.Data.ContainsKey(id) == false) continue;
                // Every detector receives the same From and To range of the packet.
                spikeDetectorsPerChannel[id].AddData(rawDataPacket.Data[id].Data, rawDataPacket.From, rawDataPacket.To);
            }
        }

        public void AddMeasurementInfo(long from, long to)
        {
            // Measurement boundaries outside an experiment are dropped, and so are ROIs and
            // statistics for them.
            if (doingExperiment == false) return;

            if (doingAnalysis)
            {
                // A. Prepare statistics for next measurement
                Interval roi = new Interval(rois.Count) { From = from, To = to };
                // Each interval's Index equals its position in rois, so the first measurement gets
                // 0, the next 1, and so on.
                rois.Add(roi);
            }
            
            // Each channel's unfinished burst is handed to the statistician with an empty list of
            // completed bursts before the measurement is closed.
            foreach(var me in currentlyDevelopingBurstsPerChannel)
            {
                statistician.AddBursts(me.Key, new List<Burst>(), me.Value);
            }

            statistician.AddMeasurementInfo(from, to);
        }

        /// <summary>
        /// Ends the analysis run; the detectors and analyzers are finished first.
        /// </summary>
        public void Finish()
        {
            // Finish last measurement interval and experiment
            foreach (var d in spikeDetectorsPerChannel.Values)
            {
                d.Finish();
            }
            foreach (var ba in burstAnalyzersPerChannel.Values)
            {
                ba.Finish();
            }

            // The experiment is stopped only after the detectors and analyzers finish, so any
            // events they raise then are still handled with doingAnalysis set.
            if (doingExperiment == true) StopExperiment();
            doingAnalysis = false;
        }

        private void Statistician_EvtResult(Statistician.ResultsEventArgs e)
        {
            EvtResults?.Invoke(e);
        }
        /* ***** DEMO ******************************************************************************************** */
        /* ***************************************************************************** */

        public void InitDemoResults(Dictionary<int, PropertyCompound> settingsSeries)
        {
            // Sets the flags directly instead of calling StartAnalysis, so stream info is not
            // applied and the progress table is not reset.
            this.doingAnalysis = true;
            foreach (var sd in spikeDetectorsPerChannel.Values)
            {
                sd.StartAnalysis();
                sd.StartExperiment();
            }
            foreach (var ba in burstAnalyzersPerChannel.Values)
            {
                ba.StartAnalysis();
                ba.StartExperiment();
            }
            long signalFrom = 0;
            // Each settingsSeries entry gets a window of 300 * ConversionFactorS2Us, placed end to
            // end from 0; bursts within a window start 60 * ConversionFactorS2Us apart.
            long signalLength = 300 * MyConvert.ConversionFactorS2Us;
            this.doingExperiment = true;

            long interSpikeInterval = 60 * MyConvert.ConversionFactorS2Us;

            var rand = new Random();
            foreach (var s in settingsSeries.Values)
            {
                long signalTo = signalFrom + signalLength;

                // New spikes for all channels
                foreach (var id in Results.Channels.Keys)
                {
                    List<Spike> newSpikes = new List<Spike>();

                    // The spike count differs by channel and series index. Example: the first
                    // entry has ID 1, the channel has ID 3 and Index is 0, so 20 - 2 + 0 = 18.
                    int numSpikes = 20 + (Results.Channels.First().Value.ID - id) + s.Index;
                    // 1.2
                    int numBursts = rand.Next(2, 5);
                    // rand.Next(2, 5) gives 2 to 4 bursts, and burst k holds numSpikes + k spikes.
                    for (int burstIndex = 0; burstIndex < numBursts; burstIndex++)
                    {
                        // 1.3
                        for (int i = 0; i < numSpikes + burstIndex; i++)
                        {
                            Spike spike = new Spike();
                            spike.ChannelID = id;
                            // Spike i of burst k lies at signalFrom + k*60 + i units of
                            // ConversionFactorS2Us. Example: window 0, burst 1, spike 2 gives 62
                            // units.
                            spike.TimeStamp = signalFrom + (burstIndex * interSpikeInterval) + (i * MyConvert.ConversionFactorS2Us);
                            spike.Amplitude = 100 * MyConvert.ConversionFactorV2MicroV;
                            newSpikes.Add(spike);
                        }
                    }

                    // The spikes are written straight into the results, and D_EvtAnalysis is
                    // called as if the detector had reported them, with signalTo as the analysis
                    // time, so the SpikeDetector is bypassed.
                    Results.Channels[id].Spikes.AddRange(newSpikes);
                    D_EvtAnalysis(new SpikeDetector.AnalysisEventArgs(id, newSpikes, signalTo));
                }

                // Analysis done: do statistics
                AddMeasurementInfo(signalFrom, signalTo);
                signalFrom += signalLength;
            }

            foreach (var sd in spikeDetectorsPerChannel.Values)
            {
                sd.FinishExperiment();
                sd.Finish();
            }
            foreach (var ba in burstAnalyzersPerChannel.Values)
            {
                ba.FinishExperiment();
                ba.Finish();
            }

            // The flags are cleared directly, without calling Finish, StopExperiment or
            // statistician.FinishExperiment.
            this.doingAnalysis = false;
            this.doingExperiment = false;
        }

        /// <summary>
        /// Carries Settings.ID and the timestamp that every channel's burst analysis has reached.
        /// </summary>
        public class ProgressEventArgs : EventArgs
        {
            public int ID { get; private set; }
            public long TimestampTo { get; private set; }

            public ProgressEventArgs(int id, long timestampTo)
            {
                ID = id;
                TimestampTo = timestampTo;
            }
        }

        /* ***************************************************************************** */
        /* ** END DEMO                                                                ** */
    }
    /// <summary>
    /// Index is the position in the analyzer's ROI list; From and To stay at -1 until they are
    /// assigned.
    /// </summary>
    public class Interval
    {
        public int Index { get; }
        public long From { set; get; }
        public long To { set; get; }

        public Interval(int index)
        {
            this.Index = index;
            this.From = -1;
            this.To = -1;
        }
    }

}
