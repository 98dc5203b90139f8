/*
 * Builds the settings objects for the filter, spike detector, spike analyzer, burst analyzer,
 * cross-channel, sweep analyzer, spike sorter and recorder instruments, and turns each into XML.
 * Each result is wrapped in a Settings element, unwrapped again and parsed back, and then its
 * field values are compared with the ones set. One helper pair adds and strips the wrapper, and
 * ReadBack asserts that parsing succeeded and hands back the out value, so a test can read back in
 * a single expression. The recorder alone is loaded from the whole wrapper node instead of its
 * first child.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Branelor.DspFilterNet;
using BranelorDisplayControls.Common;
using CaldaNor;
using CommonInstruments.CommonBurstAnalyzer;
using CommonInstruments.CommonCrossChannelInstrument;
using CommonInstruments.CommonFilterInstrument;
using CommonInstruments.CommonRecorder;
using CommonInstruments.CommonSpikeAnalyzer;
using CommonInstruments.CommonSpikeDetector;
using CommonInstruments.CommonSpikeSorter;
using CommonInstruments.CommonSweepAnalyzer;
using GalteLio.Parameter;
using GalteLio.Persistance;
using LorreNia.BranelorFilterInstrument;
using Xunit;
using static Branelor.NeuroTools.NetworkBurstDetectorAlgorithm;

namespace SolneNor.Tests.MellaNo
{
    /// <summary>
    /// Job 9: each MellaNo instrument's settings, saved as InstrumentBase.GetXmlString saves them (the settings class's XML
    /// string inside a Settings node) and read back as the instrument's SetSettingsFromXmlString reads them, give the same settings.
    /// </summary>
    public class InstrumentSettingsRoundTripTests
    {
        // InstrumentBase.GetXmlString: <Settings>{settings.GetXmlString()}</Settings>; the instruments parse that node and take its first child
        private static string SettingsNode(string settingsXml) => new XElement("Settings", XElement.Parse(settingsXml)).ToString();

        /// <summary>
        /// XElement.Parse drops insignificant whitespace by default, so FirstNode is the settings
        /// element itself rather than indentation text. Its ToString gives the parser the settings
        /// XML as it was before wrapping.
        /// </summary>
        private static string FirstChild(string settingsNode) => XElement.Parse(settingsNode).FirstNode.ToString();

        /// <summary>
        /// C# evaluates arguments left to right, so the FromXmlString call in the first argument
        /// has already assigned its out variable before that variable is passed as settings.
        /// </summary>
        private static T ReadBack<T>(ResultTuple result, T settings)
        {
            Assert.True(result.IsOK(), result.Message);
            return settings;
        }

        [Fact]
        public void FilterSettingsComeBack()
        {
            var settings = new FilterSettings { UserDefinedName = "Filter 1", DownSamplingEnabled = true, IsMultiWellLayout = true };
            // The parameters are keyed by "A1", and that key must come back unchanged for the
            // lookup below to find them.
            settings.FilterParameters = new Dictionary<string, FilterParameter>
            {
                { "A1", new FilterParameter { FilterFamilyType = FamilyType.Bessel, FilterPassType = FilterType.BandPass, Order = 4, Frequency = 300m, Bandwidth = 2700m } }
            };

            // OfflineFilterInstrument.SetSettingsFromXmlString
            FilterSettings readBack = ReadBack(FilterSettings.FromXmlString(FirstChild(SettingsNode(settings.GetXmlString())), out FilterSettings s), s);

            // If the key were lost in the round trip, the indexer would throw KeyNotFoundException
            // and fail the test.
            FilterParameter parameter = readBack.FilterParameters["A1"];
            Assert.Equal(("Filter 1", true, true), (readBack.UserDefinedName, readBack.DownSamplingEnabled, readBack.IsMultiWellLayout));
            // Decimal values such as 300m and 2700m are compared exactly, so any rounding while
            // writing or parsing would fail here.
            Assert.Equal((FamilyType.Bessel, FilterType.BandPass, 4, 300m, 2700m),
                         (parameter.FilterFamilyType, parameter.FilterPassType, parameter.Order, parameter.Frequency, parameter.Bandwidth));
        }

        [Fact]
        public void SpikeDetectorSettingsComeBack()
        {
            var settings = new SpikeDetectorSettings { UserDefinedName = "Detector", MeasureTime = 2500000 };
            // This is a dictionary nested inside a dictionary: the int-keyed thresholds inside the
            // string-keyed parameters must both survive.
            settings.DetectorSettings = new Dictionary<string, SpikeDetectorParameter>
            {
                { "A1", new SpikeDetectorParameter { Detection = DetectionType.Slope, SlopeDetection = SlopeDetectionType.SlopeAmplitude, DeadTime = 3000,
                                                     FallingStdDevFactor = 4.5m, RisingThreshold = true, MinSlopeAmplitude = 25m,
                                                     FallingThresholdValue = new Dictionary<int, decimal> { { 12, -40m } } } }
            };

            // OfflineSpikeDetector.SetSettingsFromXmlString
            SpikeDetectorSettings readBack = ReadBack(SpikeDetectorSettings.FromXmlString(FirstChild(SettingsNode(settings.GetXmlString())), out SpikeDetectorSettings s), s);

            SpikeDetectorParameter parameter = readBack.DetectorSettings["A1"];
            // The L suffix makes the expected tuple's element type match the long property. With
            // an int literal the two tuples would have different types.
            Assert.Equal(("Detector", 2500000L), (readBack.UserDefinedName, readBack.MeasureTime));
            Assert.Equal((DetectionType.Slope, SlopeDetectionType.SlopeAmplitude, 3000L, 4.5m, true, 25m),
                         (parameter.Detection, parameter.SlopeDetection, parameter.DeadTime, parameter.FallingStdDevFactor, parameter.RisingThreshold, parameter.MinSlopeAmplitude));
            // Key 12 must be read back as an int key, or the indexer throws.
            Assert.Equal(-40m, parameter.FallingThresholdValue[12]);
        }

        [Fact]
        public void SpikeAnalyzerSettingsComeBack()
        {
            var settings = new SpikeAnalyzerSettings { UserDefinedName = "Rates", Bin = true, BinTime = 250000000, ExportAnalyzerResults = true };
            // Assert.Equal compares the list as an ordered sequence, so the parameters must come
            // back in the order written.
            settings.AnalyzerParameters = new List<EnAllSpikeAnalyzerParameter> { EnAllSpikeAnalyzerParameter.Isi, EnAllSpikeAnalyzerParameter.Frequency };

            // OfflineSpikeAnalyzer.SetSettingsFromXmlString
            SpikeAnalyzerSettings readBack = ReadBack(new SpikeAnalyzerSettings().FromXmlString(FirstChild(SettingsNode(settings.GetXmlString())), out SpikeAnalyzerSettings s), s);

            // Here FromXmlString is an instance method called on a throwaway object, and the test
            // checks the out value, not that object.
            Assert.Equal(("Rates", true, 250000000L, true), (readBack.UserDefinedName, readBack.Bin, readBack.BinTime, readBack.ExportAnalyzerResults));
            Assert.Equal(new[] { EnAllSpikeAnalyzerParameter.Isi, EnAllSpikeAnalyzerParameter.Frequency }, readBack.AnalyzerParameters);
        }

        [Fact]
        public void BurstAnalyzerSettingsComeBack()
        {
            var settings = new BurstAnalyzerSettings { UserDefinedName = "Bursts", ExportAnalyzerResults = true };
            // The burst and network burst dictionaries both use the key "A1", and each must be
            // restored on its own.
            settings.DetectorSettings = new Dictionary<string, BurstDetectorSettings>
            {
                { "A1", new BurstDetectorSettings { MaxIntervalStart = 50000, MaxIntervalEnd = 100000, MinIntervalBetween = 200000, MinDuration = 10000, MinSpikeCount = 4 } }
            };
            settings.NetworkBurstDetectorSettings = new Dictionary<string, NetworkBurstDetectorSettings>
            {
                { "A1", new NetworkBurstDetectorSettings { MinChannelsActive = 6, MinSimultaneousChannels = 3, SpikeCountMode = enSpikeCountMode.Participating } }
            };

            // BurstAnalyzerBase.SetSettingsFromXmlString
            BurstAnalyzerSettings readBack = ReadBack(new BurstAnalyzerSettings().FromXmlString(FirstChild(SettingsNode(settings.GetXmlString())), out BurstAnalyzerSettings s), s);

            BurstDetectorSettings burst = readBack.DetectorSettings["A1"];
            NetworkBurstDetectorSettings network = readBack.NetworkBurstDetectorSettings["A1"];
            Assert.Equal(("Bursts", true), (readBack.UserDefinedName, readBack.ExportAnalyzerResults));
            // Interval and duration values are long, which the L literals match, while the spike
            // count is an int.
            Assert.Equal((50000L, 100000L, 200000L, 10000L, 4), (burst.MaxIntervalStart, burst.MaxIntervalEnd, burst.MinIntervalBetween, burst.MinDuration, burst.MinSpikeCount));
            Assert.Equal((6, 3, enSpikeCountMode.Participating), (network.MinChannelsActive, network.MinSimultaneousChannels, network.SpikeCountMode));
        }

        [Fact]
        public void CrossChannelSettingsComeBackWithTheirOperationPerArray()
        {
            var channels = new[] { new ChannelIdentifier(3, "21"), new ChannelIdentifier(7, "31") };
            // The reference channel is the second of the two channels, so reading it back as the
            // first one, or as a default, would fail the check on ID 7 and label "31".
            var reference = new SimpleReferenceSettings(channels) { ReferenceChannel = channels[1] };
            var settings = new CrossChannelInstrumentSettings { UserDefinedName = "Referencing", IsMultiWellLayout = true };
            // The dictionary is typed with the base CrossChannelOperationSettings, so the parser
            // has to bring back the concrete SimpleReferenceSettings from the XML alone.
            settings.CrossChannelOperationSettingsPerArray = new Dictionary<string, CrossChannelOperationSettings> { { "A1", reference } };
            settings.HeadstageOffsetDictionary = new Dictionary<string, int> { { "HS1", 60 } };

            // OfflineCrossChannelInstrument.SetSettingsFromXmlString
            CrossChannelInstrumentSettings readBack = ReadBack(CrossChannelInstrumentSettings.FromXmlString(FirstChild(SettingsNode(settings.GetXmlString())), out CrossChannelInstrumentSettings s), s);

            // Assert.IsType fails if any other type comes back, and it returns the value already
            // cast, so its channel fields can be checked.
            var readReference = Assert.IsType<SimpleReferenceSettings>(readBack.CrossChannelOperationSettingsPerArray["A1"]);
            Assert.Equal(("Referencing", true, 60), (readBack.UserDefinedName, readBack.IsMultiWellLayout, readBack.HeadstageOffsetDictionary["HS1"]));
            // The channel domain keeps both channels in the order they were given, compared here
            // by ID: 3, then 7.
            Assert.Equal(new[] { 3, 7 }, readReference.ChannelDomain.Select(c => c.ID));
            Assert.Equal((7, "31"), (readReference.ReferenceChannel.ID, readReference.ReferenceChannel.Label));
        }

        [Fact]
        public void SweepAnalyzerSettingsComeBackWithTheirRois()
        {
            var roiMap = new RoiMap();
            // Two regions on channel 5, one from 1000 to 4000 and one from 6000 to 9000, test a
            // list inside a dictionary inside a dictionary.
            roiMap.RoisPerChannel = new Dictionary<int, List<Roi>> { { 5, new List<Roi> { new Roi(1000, 4000), new Roi(6000, 9000) } } };
            var settings = new SweepAnalyzerSettings { UserDefinedName = "Sweeps", NumberOfRois = 2 };
            settings.RoiDictionary = new Dictionary<string, RoiMap> { { "A1", roiMap } };

            // SweepAnalyzerBase.SetSettingsFromXmlString
            SweepAnalyzerSettings readBack = ReadBack(SweepAnalyzerSettings.FromXmlString(FirstChild(SettingsNode(settings.GetXmlString())), out SweepAnalyzerSettings s), s);

            Assert.Equal(("Sweeps", 2), (readBack.UserDefinedName, readBack.NumberOfRois));
            // Each region comes back as a pair of long start and end values, in the order written.
            Assert.Equal(new[] { (1000L, 4000L), (6000L, 9000L) }, readBack.RoiDictionary["A1"].RoisPerChannel[5].Select(r => (r.Start, r.End)));
        }

        [Fact]
        public void SpikeSorterSettingsComeBack()
        {
            var settings = new SpikeSorterSettings { UserDefinedName = "Sorter", IsInstrumentWindowOpen = true };

            // SpikeSorterBase.SetSettingsFromXmlString
            SpikeSorterSettings readBack = ReadBack(SpikeSorterSettings.FromXmlString(FirstChild(SettingsNode(settings.GetXmlString())), out SpikeSorterSettings s), s);

            Assert.Equal(("Sorter", true), (readBack.UserDefinedName, readBack.IsInstrumentWindowOpen));
            // SpikeSorterDisplaySettings is not set in the initializer, yet the read-back object
            // must still hold a non-null value.
            Assert.NotNull(readBack.SpikeSorterDisplaySettings);
        }

        [Fact]
        public void RecorderSettingsAreLoadedFromTheSettingsNode()
        {
            var settings = new RecorderSettings { UserDefinedName = "Recorder", BaseFileName = "Culture7", Prefix = EnFilenamePrefixSuffix.None,
                                                  Suffix = EnFilenamePrefixSuffix.DateTime, FileDescription = "day 14", AllInOneFile = true };

            // RecorderBase.SetSettingsFromXmlString hands the whole Settings node to LoadFromXmlString
            var readBack = new RecorderSettings();
            // Unlike the other settings, this one is given the whole Settings node rather than its
            // first child, so LoadFromXmlString has to find the settings inside the wrapper.
            ResultTuple result = readBack.LoadFromXmlString(SettingsNode(settings.GetXmlString()));

            Assert.True(result.IsOK(), result.Message);
            // The prefix None and the suffix DateTime are different values, so swapping the two
            // fields while reading would fail this check.
            Assert.Equal(("Recorder", "Culture7", EnFilenamePrefixSuffix.None, EnFilenamePrefixSuffix.DateTime, "day 14", true),
                         (readBack.UserDefinedName, readBack.BaseFileName, readBack.Prefix, readBack.Suffix, readBack.FileDescription, readBack.AllInOneFile));
        }
    }
}
