/*
 * Keeps one SpikeAnalyzerAlgorithm per timestamp-stream id and routes each batch of spike
 * timestamps to the algorithm whose id matches the batch. Ids must first be registered with
 * AddAnalyzer. Settings must be applied before batches arrive, because the per-id algorithm reads
 * the bin length from them on every batch. Reset, SetSettings and the all-ids overload of
 * SetStartTimeForFirstBin fan out to each registered algorithm. GetHistograms and
 * GetAnalyzerDataForMissingBins gather the per-id results into new dictionaries keyed by id.
 */
using NorneMex.Core.Instruments.Accessories;
using System.Collections.Generic;
using GalteLio.Parameter;

namespace CommonInstruments.CommonSpikeAnalyzer
{
    public class Analyzer
    {
        private readonly Dictionary<int, SpikeAnalyzerAlgorithm> spikeAnalyzerAlgorithms;

        public Analyzer()
        {
            this.spikeAnalyzerAlgorithms = new Dictionary<int, SpikeAnalyzerAlgorithm>();
        }

        public void Clear()
        {
            this.spikeAnalyzerAlgorithms.Clear();
        }

        public void AddAnalyzer(int id)
        {
            // Dictionary.Add throws ArgumentException for an id that is already registered, so
            // call Clear before rebuilding the set.
            this.spikeAnalyzerAlgorithms.Add(id, new SpikeAnalyzerAlgorithm());
        }

        public void AnalyzeSpikes(SpikeTimestampsEventArgs spikeTimestampsEventArgs, out SpikeAnalyzerEvent spikeAnalyzerEvent,
                                  out SpikeAnalyzerEvent spikeAnalyzerEventBin)
        {
            // The batch's TimeStampID selects the algorithm. For an unknown id both outputs are
            // null, so callers must check for null before using them.
            int id = spikeTimestampsEventArgs.Timestamp.TimeStampID;

            // Should never happen.
            if (!this.spikeAnalyzerAlgorithms.ContainsKey(id))
            {
                spikeAnalyzerEvent = null;
                spikeAnalyzerEventBin = null;
                return;
            }

            List<SpikeAnalyzerData> analyzerData, analyzerDataBin;
            this.spikeAnalyzerAlgorithms[id].AnalyzeTimestamps(spikeTimestampsEventArgs, out analyzerData, out analyzerDataBin);

            // Two events come back: one with per-spike values (interval and instantaneous rate)
            // and one with the bins that closed during this batch. The bin list is empty when no
            // bin closed.
            spikeAnalyzerEvent = new SpikeAnalyzerEvent(id, analyzerData);
            spikeAnalyzerEventBin = new SpikeAnalyzerEvent(id, analyzerDataBin);
        }

        public void Reset()
        {
            foreach (SpikeAnalyzerAlgorithm sAA in this.spikeAnalyzerAlgorithms.Values)
            {
                sAA.Reset();
            }
        }

        public void SetStartTimeForFirstBin(long startTime)
        {
            foreach (SpikeAnalyzerAlgorithm sAA in this.spikeAnalyzerAlgorithms.Values)
            {
                sAA.SetStartTimeForFirstBin(startTime);
            }
        }

        public void SetStartTimeForFirstBin(int id, long startTime)
        {
            // Unlike AnalyzeSpikes, an unregistered id here throws KeyNotFoundException.
            this.spikeAnalyzerAlgorithms[id].SetStartTimeForFirstBin(startTime);
        }

        public Dictionary<int, SpikeAnalyzerEvent> GetAnalyzerDataForMissingBins(long maxToTick)
        {
            Dictionary<int, SpikeAnalyzerEvent> analyzerData = new Dictionary<int, SpikeAnalyzerEvent>();

            // Every registered id gets an entry, even when its list of closed bins is empty.
            foreach (KeyValuePair<int, SpikeAnalyzerAlgorithm> sAA in this.spikeAnalyzerAlgorithms)
            {
                List<SpikeAnalyzerData> data = sAA.Value.GetAnalyzerDataForMissingBins(maxToTick);
                analyzerData.Add(sAA.Key, new SpikeAnalyzerEvent(sAA.Key, data));
            }
            return analyzerData;
        }

        public void SetSettings(SpikeAnalyzerSettings spikeAnalyzerSettings)
        {
            foreach (SpikeAnalyzerAlgorithm sAA in this.spikeAnalyzerAlgorithms.Values)
            {
                sAA.SetSettings(spikeAnalyzerSettings);
            }

        }

        public Dictionary<int, long[]> GetHistograms()
        {
            Dictionary<int, long[]> histogram = new Dictionary<int, long[]>();

            foreach (KeyValuePair<int, SpikeAnalyzerAlgorithm> sAA in this.spikeAnalyzerAlgorithms)
            {
                // GetHistogram hands back the algorithm's live array, not a copy. Reset replaces
                // that array, so an array fetched earlier stops updating after a reset.
                long[] histo = sAA.Value.GetHistogram();
                histogram.Add(sAA.Key, histo);
            }
            return histogram;
        }

        public long GetTotalNumberOfSpikes(int id)
        {
            return this.spikeAnalyzerAlgorithms[id].GetTotalNumberOfSpikes();
        }

    }
}
