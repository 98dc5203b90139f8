using System;
using System.Collections.Generic;
using System.Linq;
using YAXLib;
using NorneMex.Core.Instruments.Accessories;
using CaldaNor;
using NorneMex.Utilities;

namespace CommonInstruments.CommonSpikeDetector
{
    /// <summary>
    /// One detection parameter set, stored per detector in SpikeDetectorSettings.DetectorSettings
    /// under the detector serial number.
    /// </summary>
    public class SpikeDetectorParameter
    {
        /// <summary>Edge detection type which we are using.</summary>
        public DetectionType Detection { get; set; }
        /// <summary>Factor for channel standard deviation, which will be used for the threshold for rising edge detection.</summary>
        public decimal RisingStdDevFactor { get; set; }
        /// <summary>Factor for channel standard deviation, which will be used for the threshold for falling edge detection.</summary>
        public decimal FallingStdDevFactor { get; set; }
        /// <summary>Dead time between two detected events.</summary>
        public long DeadTime { get; set; }
        /// <summary>True if rising threshold is active, otherwise false.</summary>
        public bool RisingThreshold { get; set; }
        /// <summary>True if falling threshold is active, otherwise false.</summary>
        public bool FallingThreshold { get; set; }
        /// <summary>Value for the rising threshold of each channel.</summary>
        [YAXDictionary(EachPairName = "Channel", KeyName = "HardwareID", ValueName = "RisingThreshold", SerializeKeyAs = YAXNodeTypes.Attribute, SerializeValueAs = YAXNodeTypes.Attribute)]
        [YAXSerializeAs("RisingThresholdSettings")]
        public Dictionary<int, decimal> RisingThresholdValue { get; set; }
        /// <summary>Value for the falling threshold of each channel.</summary>
        [YAXDictionary(EachPairName = "Channel", KeyName = "HardwareID", ValueName = "FallingThreshold", SerializeKeyAs = YAXNodeTypes.Attribute, SerializeValueAs = YAXNodeTypes.Attribute)]
        [YAXSerializeAs("FallingThresholdSettings")]
        public Dictionary<int, decimal> FallingThresholdValue { get; set; }

        /// <summary>Slope detection state.</summary>
        public SlopeDetectionType SlopeDetection { get; set; }
        /// <summary>Lower limit of raise time measured from cross of the zero value to the beginning of the peak.</summary>
        public long MinSlopeRaiseTime { get; set; }
        /// <summary>Upper limit of raise time measured from cross of the zero value to the beginning of the peak.</summary>
        public long MaxSlopeRaiseTime { get; set; }
        /// <summary>Voltage slope amplitude threshold. Minimal voltage threshold difference between minimum peak and dip within slope raise time.</summary>
        public decimal MinSlopeAmplitude { get; set; }
        /// <summary>Voltage slope standard deviation. Minimal voltage threshold difference, defined as multiple of standard deviation between minimum peak and dip within slope raise time.</summary>
        public decimal MinSlopeStdDev { get; set; }

        /// <summary>Buffer size before event detection.</summary>
        public long PreTrigger { get; set; }
        /// <summary>Buffer size after event detection.</summary>
        public long PostTrigger { get; set; }

        /// <summary>Standard constructor for Spike Settings. Sets all Parameters to standard values.</summary>
        public SpikeDetectorParameter()
        {
            Detection = DetectionType.Threshold;
            RisingStdDevFactor = 5.0M;
            // The falling factor defaults to the negative of the rising factor, 5 versus -5.
            FallingStdDevFactor = -5.0M;
            DeadTime = 3000;
            RisingThreshold = false;
            // By default only the falling threshold is active; rising stays off.
            FallingThreshold = true;
            // Both threshold maps start empty rather than null; entries are keyed by channel
            // hardware ID.
            RisingThresholdValue = new Dictionary<int, decimal>();
            FallingThresholdValue = new Dictionary<int, decimal>();

            // The standard-deviation slope mode is the default, with a raise-time window of 100 to
            // 1000.
            SlopeDetection = SlopeDetectionType.SlopeStdDev;
            MinSlopeRaiseTime = 100;
            MaxSlopeRaiseTime = 1000;
            MinSlopeAmplitude = -1000m;
            MinSlopeStdDev = -10m;

            // The static defaults are initialized before any constructor runs, so these reads
            // always see 1000 and 2000.
            PreTrigger = DefaultPreTrigger;
            PostTrigger = DefaultPostTrigger;
        }

        /// <summary>Copies all parameters except the threshold values from the given template.</summary>
        public void SetAllParametersTo(SpikeDetectorParameter spikeDetectorParameterTemplate)
        {
            // The template must not be null, or the first read throws NullReferenceException. Both
            // per-channel threshold maps are left as they are, so a template copy keeps each
            // detector's own channel values.
            Detection = spikeDetectorParameterTemplate.Detection;
            RisingStdDevFactor = spikeDetectorParameterTemplate.RisingStdDevFactor;
            FallingStdDevFactor = spikeDetectorParameterTemplate.FallingStdDevFactor;
            DeadTime = spikeDetectorParameterTemplate.DeadTime;
            RisingThreshold = spikeDetectorParameterTemplate.RisingThreshold;
            FallingThreshold = spikeDetectorParameterTemplate.FallingThreshold;

            SlopeDetection = spikeDetectorParameterTemplate.SlopeDetection;
            MinSlopeRaiseTime = spikeDetectorParameterTemplate.MinSlopeRaiseTime;
            MaxSlopeRaiseTime = spikeDetectorParameterTemplate.MaxSlopeRaiseTime;
            MinSlopeAmplitude = spikeDetectorParameterTemplate.MinSlopeAmplitude;
            MinSlopeStdDev = spikeDetectorParameterTemplate.MinSlopeStdDev;

            PreTrigger = spikeDetectorParameterTemplate.PreTrigger;
            PostTrigger = spikeDetectorParameterTemplate.PostTrigger;
        }

        static long DefaultPreTrigger = 1000;
        static long DefaultPostTrigger = 2000;
    }
}
