using CommonInstruments.CommonSpikeDetector;
using Xunit;

namespace SolneNor.Tests.CommonInstruments
{
    /// <summary>
    /// Job 1: detect spikes. SpikeDetectorBase.DetectSpikes sits in the instrument (which cannot load here); it branches on
    /// the detection type of the <see cref="SpikeDetectorParameter"/>: these tests check that the names it branches on
    /// meet the values the settings and the offline view model (014) hand it.
    /// </summary>
    public class SpikeDetectorTests
    {
        [Fact]
        public void DefaultParameterTakesTheThresholdFromTheNoiseStatisticsBranch()
        {
            var parameter = new SpikeDetectorParameter();

            // DetectSpikes: "Detection == ManualThreshold || Detection == StatisticalValues" -> threshold detection
            Assert.Equal(DetectionType.StatisticalValues, parameter.Detection);
        }

        [Fact]
        public void SlopeAndOfflineViewModelNamesMeetTheDetectionTypes()
        {
            // DetectSpikes: "SlopeDetection == SlopeDetectionType.Amplitude" -> minimal amplitude of the slope
            Assert.Equal(SlopeDetectionType.SlopeAmplitude, SlopeDetectionType.Amplitude);
            // The offline view model's none, negative and positive must carry the same values as
            // Threshold, ManualThreshold and Slope. Renumbering one set without the other breaks
            // this.
            Assert.Equal(new[] { DetectionType.Threshold, DetectionType.ManualThreshold, DetectionType.Slope },
                new[] { DetectionType.none, DetectionType.negative, DetectionType.positive });
        }

    }
}
