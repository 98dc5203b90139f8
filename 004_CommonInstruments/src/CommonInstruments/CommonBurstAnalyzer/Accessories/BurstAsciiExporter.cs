/*
 * Builds a tab-separated text report of the burst results of one array and writes it to a file.
 * WriteToFile writes a header line, then up to four tables in a fixed order: burst counts per
 * channel, bursts per channel, network bursts, and the array's network summary. Each table is
 * guarded by its own config flag and is followed by a blank line. Bursts come from the display
 * view model keyed by hardware ID, with start and duration in microseconds, and are converted to
 * seconds. The summary row reads the network burst detector stored under the array index.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Branelor.MeaConfigurations;
using Branelor.NeuroTools.BurstDetectorAlgorithm;
using CaldaNor;

namespace CommonInstruments.CommonBurstAnalyzer.Accessories
{
    /// <summary>
    /// Writes the burst and network burst tables of the burst analyzer as tab separated text.
    /// The bursts are read from the display view model (start and duration in microseconds per hardware ID),
    /// the aggregated network burst values from the network burst detectors (one per array).
    /// </summary>
    public class BurstAsciiExporter
    {
        /// <summary>
        /// Source of the per-channel and network burst dictionaries. When it or its display view
        /// model is null, the burst tables get headers only and the channel summary shows 0 for
        /// every channel.
        /// </summary>
        public BurstAnalyzerViewModel BurstAnalyzerViewModel { get; set; }

        /// <summary>
        /// Keyed by array index. AppendArrayBurstsToString skips the summary when this is null or
        /// has no entry for the array.
        /// </summary>
        public Dictionary<int, NetworkBurstDetector> NetworkBurstDetectors { get; set; }

        public Dictionary<int, BurstDetector> BurstDetectors { get; set; }

        public BiDirectionalDictionary<int, long> TimeStampIdToHwId { get; set; }

        /// <summary> The file of the results of an array: arrays of a layout with more than one array get their name appended. </summary>
        public static string CalculateResultFileName(string fileName, MeaLayout layout, int arrayIndex)
        {
            // A null layout or a single-array layout keeps the name unchanged, so all results go
            // to fileName itself.
            if (layout == null || layout.GetNumberOfArrays() <= 1)
            {
                return fileName;
            }

            // Multi-linear layouts take the multiwell array name, and other multi-array layouts
            // take the plain array name.
            string arrayName = layout.MultiWellInfo?.MultiLinearLayoutInfo != null ? layout.GetMultiwellArrayNameFromArrayIndex(arrayIndex) : layout.GetArrayNameFromArrayIndex(arrayIndex);
            // For example, C:\data\run.txt with array name A1 gives C:\data\run_A1.txt. A null
            // directory falls back to an empty string so that Path.Combine is not given null.
            return Path.Combine(Path.GetDirectoryName(fileName) ?? string.Empty, Path.GetFileNameWithoutExtension(fileName) + "_" + arrayName + Path.GetExtension(fileName));
        }

        /// <summary>
        /// True when no file exists at the path. Pass the name from CalculateResultFileName to
        /// check the file that WriteToFile actually creates.
        /// </summary>
        public static bool IsWritingToNewFile(string fileName)
        {
            return !File.Exists(fileName);
        }

        public void WriteToFile(string fileName, List<MeaElectrode> channels, MeaLayout layout, int arrayIndex, BurstAsciiExportConfig config)
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("SolneNor Experimenter Burst Analyzer ASCII Export");
            stringBuilder.AppendLine();
            AppendArrayInfoToString(channels, stringBuilder, config.AggregatedConfig);
            AppendChannelBurstsToString(channels, stringBuilder, config.BurstConfig);
            AppendNetworkBurstsToString(arrayIndex, stringBuilder, config.BurstConfig);
            AppendArrayBurstsToString(arrayIndex, stringBuilder, config.AggregatedConfig);

            // WriteAllText replaces any existing file at the per-array name, so in multi-array
            // layouts each array index gets its own file.
            File.WriteAllText(CalculateResultFileName(fileName, layout, arrayIndex), stringBuilder.ToString());
        }

        /// <summary> Number of bursts per channel. </summary>
        public void AppendArrayInfoToString(List<MeaElectrode> channels, StringBuilder stringBuilder, AggregatedBurstExportConfig config)
        {
            if (!config.ExportChannelSummary)
            {
                return;
            }

            stringBuilder.AppendLine("Channel\tNumber of Bursts");
            foreach (var channel in channels)
            {
                // Count of the channel's burst dictionary, which is 0 when the channel has no
                // entry.
                stringBuilder.AppendLine(channel.Name + "\t" + GetBursts(channel.HardwareID).Count);
            }
            stringBuilder.AppendLine();
        }

        /// <summary> The bursts of each channel: start and duration in seconds. </summary>
        public void AppendChannelBurstsToString(List<MeaElectrode> channels, StringBuilder stringBuilder, BurstExportConfig config)
        {
            if (!config.ExportChannelBursts)
            {
                return;
            }

            stringBuilder.AppendLine("Channel\tStart [s]\tDuration [s]");
            foreach (var channel in channels)
            {
                // SortedDictionary enumerates by ascending key, so a channel's rows are in
                // start-time order. Key is the start and Value the duration.
                foreach (var burst in GetBursts(channel.HardwareID))
                {
                    stringBuilder.AppendLine(channel.Name + "\t" + Seconds(burst.Key) + "\t" + Seconds(burst.Value));
                }
            }
            stringBuilder.AppendLine();
        }

        /// <summary> The network bursts: start and duration in seconds. </summary>
        public void AppendNetworkBurstsToString(int arrayIndex, StringBuilder stringBuilder, BurstExportConfig config)
        {
            if (!config.ExportNetworkBursts)
            {
                return;
            }

            stringBuilder.AppendLine("Network Burst\tStart [s]\tDuration [s]");
            var networkBursts = BurstAnalyzerViewModel?.BurstAnalyzerDisplayViewModel?.NetworkBursts;
            if (networkBursts != null)
            {
                int number = 1;
                foreach (var burst in networkBursts)
                {
                    // The post-increment numbers the network bursts 1, 2, 3 and so on, in
                    // enumeration order.
                    stringBuilder.AppendLine(number++ + "\t" + Seconds(burst.Key) + "\t" + Seconds(burst.Value));
                }
            }
            stringBuilder.AppendLine();
        }

        /// <summary> The aggregated network burst values of the array. </summary>
        public void AppendArrayBurstsToString(int arrayIndex, StringBuilder stringBuilder, AggregatedBurstExportConfig config)
        {
            if (!config.ExportNetworkSummary || NetworkBurstDetectors == null || !NetworkBurstDetectors.TryGetValue(arrayIndex, out var detector))
            {
                return;
            }

            // The header and the single data row both have seven columns, in the same order.
            stringBuilder.AppendLine("Spikes\tNetwork Bursts\tMean Duration [s]\tMean Spikes in Bursts\tMean Spike Rate [Hz]\tMean Inter Burst Interval [s]\tSpikes in Bursts [%]");
            // Counts are plain invariant integers, means and the percentage use three decimals,
            // and the duration and interval go through Seconds.
            stringBuilder.AppendLine(string.Join("\t",
                detector.NumberOfSpikes.ToString(CultureInfo.InvariantCulture),
                detector.NumberOfBursts.ToString(CultureInfo.InvariantCulture),
                Seconds(detector.MeanBurstDuration),
                detector.MeanSpikesInBursts.ToString("F3", CultureInfo.InvariantCulture),
                detector.MeanSpikeRate.ToString("F3", CultureInfo.InvariantCulture),
                Seconds(detector.MeanInterBurstInterval),
                detector.PercentageSpikesInBursts.ToString("F3", CultureInfo.InvariantCulture)));
            stringBuilder.AppendLine();
        }

        private SortedDictionary<long, long> GetBursts(int hardwareID)
        {
            var bursts = BurstAnalyzerViewModel?.BurstAnalyzerDisplayViewModel?.Bursts;
            if (bursts != null && bursts.TryGetValue(hardwareID, out var channelBursts))
            {
                return channelBursts;
            }

            // A fresh empty dictionary lets callers count or enumerate without null checks. It is
            // not stored anywhere.
            return new SortedDictionary<long, long>();
        }

        private static string Seconds(double microseconds)
        {
            // Divides by one million and formats with six decimals in the invariant culture, so
            // the separator is always a dot. For example, 1500000 gives 1.500000 and 250 gives
            // 0.000250.
            return (microseconds / 1e6).ToString("F6", CultureInfo.InvariantCulture);
        }
    }
}
