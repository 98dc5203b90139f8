/*
 * Computes spike statistics for one timestamp stream across consecutive batches. For each spike it
 * takes the interval since the previous spike (also across batch boundaries), derives an
 * instantaneous firing rate from it and counts the interval into a 100-column histogram.
 * Separately, it counts spikes into fixed-length bins, whose length comes from the settings, and
 * emits a rate for each bin once the batch windows pass its end. The last timestamp, the total
 * count, the partial bin count tmpN and the current bin start all carry over between calls. Reset
 * clears all of these except the bin start, which SetStartTimeForFirstBin sets.
 */
using System;
using System.Collections.Generic;
using GalteLio.Parameter;
using NorneMex.Core.Instruments.Accessories;
using Branelor.DataStream;

namespace CommonInstruments.CommonSpikeAnalyzer
{
    public class SpikeAnalyzerAlgorithm
    {
        
        /// <summary>
        /// This is public, static and mutable, so a change affects every instance. With 100 columns
        /// of 10000 µs, the histogram covers intervals below 1 s.
        /// </summary>
        public static long histogramColumnWidthInMicroSecs = 10000; //W
        private const long histogramWidthInMicroSecs = 1000000; //H 0.5/10000*1000000<100
        private const long numberOfHistogramColumns = 100;

        private long[] histogram;
        private long lastTimeStamp;
        private long totalNumberOfSpikes;
        private SpikeAnalyzerSettings settings;
        private long startTimeOfCurrentBin;
        /// <summary>
        /// Spikes already counted into the still-open bin from earlier batches; they are added in
        /// when that bin closes.
        /// </summary>
        private long tmpN;

        public SpikeAnalyzerAlgorithm()
        {
            // MinValue means "no previous spike", so the next spike is reported with NaN values
            // and adds nothing to the histogram.
            this.lastTimeStamp = Int64.MinValue;
            this.histogram = new long[numberOfHistogramColumns];
        }

        public void AnalyzeTimestamps(SpikeTimestampsEventArgs timestampsEventArgs, out List<SpikeAnalyzerData> analyzerData, out List<SpikeAnalyzerData> analyzerDataBin)
        {
            analyzerData = CalculateValuesNotBin(timestampsEventArgs);
            analyzerDataBin = CalculateValuesBin(timestampsEventArgs);
        }

        private List<SpikeAnalyzerData> CalculateValuesNotBin(SpikeTimestampsEventArgs e)
        {
            List<SpikeAnalyzerData> analyzerData = new List<SpikeAnalyzerData>();
            foreach (TimeStamp ts in e.Timestamp.TimeStamps)
            {
                // Ignore first timestamp.
                if (this.lastTimeStamp == Int64.MinValue)
                {
                    analyzerData.Add(new SpikeAnalyzerData(ts.Timestamp, Double.NaN, Double.NaN, Double.NaN));
                }
                else
                {
                    double isi = (double)(ts.Timestamp - this.lastTimeStamp);
                    // Intervals of 1 s or more give a ratio of 100 or more and are skipped by the
                    // histogram, though still reported. Example: an interval of 25300 µs gives
                    // 2.53, which the cast truncates to column 2.
                    if (isi / histogramColumnWidthInMicroSecs < numberOfHistogramColumns )
                        this.histogram[(long)(isi / histogramColumnWidthInMicroSecs)]++;


                    // Intervals are in microseconds, so this is spikes per second. Example: 25000
                    // µs gives 40.
                    var instFireRate = 1E6 / isi;
                    analyzerData.Add(new SpikeAnalyzerData(ts.Timestamp, isi, instFireRate, Double.NaN));
                }

                this.lastTimeStamp = ts.Timestamp;
                this.totalNumberOfSpikes++;
            }

            return analyzerData;
        }

        private List<SpikeAnalyzerData> CalculateValuesBin(SpikeTimestampsEventArgs e)
        {
            List<SpikeAnalyzerData> analyzerData = new List<SpikeAnalyzerData>();
            // The settings hold nanoseconds and integer division converts them to microseconds.
            // Example: the default of 1,000,000,000 ns gives 1,000,000 µs.
            long binTime = this.settings.BinTime / 1000L; // in microseconds

            long @from = e.Timestamp.From;
            long to = e.Timestamp.To;

            // The batch ends before the current bin begins, so no bin can close and nothing is
            // emitted.
            if (startTimeOfCurrentBin > to)
            {
                tmpN += CalculateCurrentTimeInBin(startTimeOfCurrentBin, to, e.Timestamp.TimeStamps);
                return analyzerData; // no further calculation necessary this dataframe was not reached yet
            }

            // Each pass either closes the current bin or adds this batch's spikes in the open bin
            // to tmpN and returns. Closing a bin emits it stamped at its end time with tmpN plus
            // this batch's spikes inside it, then moves the start on by binTime. Example with
            // binTime 1,000,000, start 0 and a batch from 0 to 2,500,000: the bin [0, 1e6) closes,
            // then [1e6, 2e6) closes, and the spikes in [2e6, 2.5e6) go to tmpN.
            while (startTimeOfCurrentBin <= to)
            {
                if (startTimeOfCurrentBin <= @from)
                {
                    // The bin ended before this batch began, so only the carried-over tmpN counts.
                    // Example: 5 spikes in a 1,000,000 µs bin give 5 per second.
                    if (startTimeOfCurrentBin + binTime <= @from)
                    {
                        double fR = ((double)tmpN * 1E6 / binTime);
                        analyzerData.Add(new SpikeAnalyzerData(startTimeOfCurrentBin + binTime, Double.NaN, fR, tmpN));
                        tmpN = 0; // reset N for further calculations
                        startTimeOfCurrentBin += binTime; // prepare for further calculations
                    }
                    else if (startTimeOfCurrentBin + binTime <= to)
                    {
                        // Counting starts at from rather than at the bin start, because the
                        // earlier part of this bin arrived in previous batches and is already in
                        // tmpN.
                        long n = CalculateCurrentTimeInBin(@from, startTimeOfCurrentBin + binTime, e.Timestamp.TimeStamps) + tmpN;
                        double fR = (n * 1E6 / binTime);

                        analyzerData.Add(new SpikeAnalyzerData(startTimeOfCurrentBin + binTime, Double.NaN, fR, n));
                        tmpN = 0; // reset N for further calculations
                        startTimeOfCurrentBin += binTime; // prepare for further calculations
                    }
                    else // bin time is not reached after this timeframe
                    {
                        // The open bin outlasts this batch, so its spikes are kept in tmpN for the
                        // next call.
                        tmpN += CalculateCurrentTimeInBin(@from, to, e.Timestamp.TimeStamps);
                        return analyzerData;
                    }
                }
                else if (startTimeOfCurrentBin + binTime > to)
                {
                    // The bin starts inside this batch but ends after it, so its spikes so far are
                    // carried in tmpN.
                    tmpN += CalculateCurrentTimeInBin(startTimeOfCurrentBin, to, e.Timestamp.TimeStamps);
                    return analyzerData;
                }
                else
                {
                    // The bin lies entirely inside this batch.
                    long n = CalculateCurrentTimeInBin(startTimeOfCurrentBin, startTimeOfCurrentBin + binTime, e.Timestamp.TimeStamps) + tmpN;
                    double fR = (n * 1E6 / binTime);

                    analyzerData.Add(new SpikeAnalyzerData(startTimeOfCurrentBin + binTime, Double.NaN, fR, n));
                    tmpN = 0; // reset N for further calculations
                    startTimeOfCurrentBin += binTime; // prepare for further calculations
                }
            }
            return analyzerData;
        }

        /// <summary>
        /// Returns a count, not a time: the number of timestamps in [start, end). The early break
        /// relies on the array being in ascending order.
        /// </summary>
        private int CalculateCurrentTimeInBin(long start, long end, TimeStamp[] ts)
        {
            int tmpNCur = 0;

            foreach (TimeStamp t in ts)
            {
                if (t.Timestamp >= end)
                    break;
                if (t.Timestamp >= start)
                    tmpNCur++;
            }

            return tmpNCur;
        }

        public void Reset()
        {
            this.lastTimeStamp = Int64.MinValue;
            this.histogram = new long[numberOfHistogramColumns];
            this.totalNumberOfSpikes = 0;
            this.tmpN = 0;
        }

        public void SetStartTimeForFirstBin(long startTime)
        {
            this.startTimeOfCurrentBin = startTime;
        }

        /// <summary>
        /// Closes every bin ending at or before maxToTick without new spikes: the first uses tmpN
        /// and later ones get 0. Example: tmpN 3, start 0, binTime 1e6 and maxToTick 2.5e6 give
        /// entries at 1e6 (3 per second) and 2e6 (0), and the start becomes 2e6.
        /// </summary>
        public List<SpikeAnalyzerData> GetAnalyzerDataForMissingBins(long maxToTick)
        {
            List<SpikeAnalyzerData> analyzerDataBinSoFar = new List<SpikeAnalyzerData>();
            long binTime = this.settings.BinTime / 1000L; // in microseconds

            while (startTimeOfCurrentBin + binTime <= maxToTick)
            {
                double fR = ((double)tmpN * 1E6 / binTime);
                analyzerDataBinSoFar.Add(new SpikeAnalyzerData(startTimeOfCurrentBin + binTime, Double.NaN, fR, tmpN));

                tmpN = 0; // reset N for further calculations
                this.startTimeOfCurrentBin += binTime;
            }            

            return analyzerDataBinSoFar;           
        }

        public long[] GetHistogram()
        {
            return this.histogram;
        }

        public long GetTotalNumberOfSpikes()
        {
            return this.totalNumberOfSpikes;
        }

        public void SetSettings(SpikeAnalyzerSettings spikeAnalyzerSettings)
        {
            // The reference must be set before AnalyzeTimestamps or GetAnalyzerDataForMissingBins
            // is called, because both read settings.BinTime.
            this.settings = spikeAnalyzerSettings;
        }
    }
}
