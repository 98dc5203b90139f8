using System.Collections.Generic;
using Branelor.DeviceTools;
using BranelorDisplayControls.Common;
using CommonInstruments.CommonSweepAnalyzer;
using GalteLio.Parameter;
using Xunit;

namespace SolneNor.Tests.CommonInstruments
{
    /// <summary>
    /// Job 7: the values of the regions of interest in a sweep, as SweepAnalyzerBase.AnalyzeSweep computes them for every
    /// channel and sweep, with the default ROIs of the settings' <see cref="RoiMap"/> (paired pulse: two ROIs), the samples
    /// converted with the stream's factor as SweepAnalyzerBase.AnalyzeAndPlotData hands it on (the unit info gives pV per step).
    /// </summary>
    public class SweepAnalyzerTests
    {
        private const long Tick = 50_000; // ns, 20 kHz

        private static int[] Sweep()
        {
            // 50 ms; ROI 1 (10..20 ms): -100 at 15 ms rising by 4 per sample to 60 at 17 ms;
            // ROI 2 (30..40 ms): -200 at 35 ms rising by 8 per sample to 120 at 37 ms
            var sweep = new int[1000];
            // At 50 µs per sample, sample 300 is at 15 ms and sample 340 at 17 ms. Likewise 700 is
            // at 35 ms and 740 at 37 ms.
            for (int k = 0; k <= 40; k++)
            {
                sweep[300 + k] = -100 + 4 * k;
                sweep[700 + k] = -200 + 8 * k;
            }
            return sweep;
        }

        [Fact]
        public void ComputesTheValuesOfEachRoiAndThePairedPulseRatios()
        {
            var settings = new SweepAnalyzerSettings();
            // Two ROIs give the paired-pulse case, laid out for channel 5 only.
            settings.AddOrRemoveRois(2);
            settings.RoiDictionary["MEA"] = new RoiMap { RoisPerChannel = SweepAnalyzerSettings.MakeRois(settings.NumberOfRois, new List<int> { 5 }) };
            List<Roi> rois = settings.RoiDictionary["MEA"].RoisPerChannel[5];

            var unitInfo = new PhysicalUnitInfoHandler { Unit = "V", Exponent = -12 };
            unitInfo.ConversionFactors.ConversionFactor = 500_000m; // 0.5 µV per step

            List<Dictionary<EnSweepAnalyzerParameter, double>> values = SweepRoiValues.Compute(Sweep(), Tick, SweepRoiValues.MicroVoltsPerStep(unitInfo), rois);

            Assert.Equal(2, values.Count);
            Dictionary<EnSweepAnalyzerParameter, double> first = values[0];
            // At 0.5 µV per step, -100 becomes -50 and 60 becomes 30, so peak to peak is 80.
            Assert.Equal((-50.0, 30.0, 80.0), (first[EnSweepAnalyzerParameter.Minimum], first[EnSweepAnalyzerParameter.Maximum], first[EnSweepAnalyzerParameter.PeakPeak]));
            // Times are in µs.
            Assert.Equal((15_000.0, 17_000.0), (first[EnSweepAnalyzerParameter.TimeMinimum], first[EnSweepAnalyzerParameter.TimeMaximum]));
            // 80 µV over 2 ms is 40 000 µV/s. The rise is linear, so the 10-90 slope is the same.
            Assert.Equal(40_000.0, first[EnSweepAnalyzerParameter.Slope], 6);
            Assert.Equal(40_000.0, first[EnSweepAnalyzerParameter.Slope1090], 6);

            Dictionary<EnSweepAnalyzerParameter, double> second = values[1];
            // 320 steps * 0.5 gives 160 µV.
            Assert.Equal((160.0, 35_000.0), (second[EnSweepAnalyzerParameter.PeakPeak], second[EnSweepAnalyzerParameter.TimeMinimum]));
            // The paired-pulse values are the second ROI over the first: 160 / 80 = 2, and 80 000
            // / 40 000 = 2 for the slopes.
            Assert.Equal(2.0, second[EnSweepAnalyzerParameter.PairedPulsePeakPeak], 9);
            Assert.Equal(2.0, second[EnSweepAnalyzerParameter.PairedPulseSlope], 9);
            Assert.Equal(35_000.0 / 15_000.0, second[EnSweepAnalyzerParameter.PairedPulseTimeMinimum], 9);
        }

        [Fact]
        public void ASecondRoiBeyondTheSweepHasNoValues()
        {
            // ROI bounds are in ns. The second ROI, 60..70 ms, starts after the 50 ms sweep ends.
            var rois = new List<Roi> { new Roi(10_000_000, 20_000_000), new Roi(60_000_000, 70_000_000) };

            // A factor of 1.0 leaves the values in steps, so the minimum is the raw -100.
            List<Dictionary<EnSweepAnalyzerParameter, double>> values = SweepRoiValues.Compute(Sweep(), Tick, 1.0, rois);

            Assert.Equal(-100.0, values[0][EnSweepAnalyzerParameter.Minimum]);
            Assert.Empty(values[1]);
        }
    }
}
