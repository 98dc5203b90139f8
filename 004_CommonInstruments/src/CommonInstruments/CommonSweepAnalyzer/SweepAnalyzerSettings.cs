/*
 * Holds the sweep analyzer's settings and round-trips them as XML through YAXLib. The constructor
 * and FromXmlString both leave RoiDictionary and HeadstageOffsetDictionary non-null, so code
 * reading them needs no null check. ROIs are kept per array name, then per hardware ID, as lists
 * whose length is expected to equal NumberOfRois. MakeRois builds such lists, and AddOrRemoveRois
 * trims or extends every list in RoiDictionary before storing the new count. Both paths take their
 * default windows from CreateDefaultRoi, so the ROI at a given index gets the same window
 * whichever path creates it.
 */
using System.Collections.Generic;
using System.Linq;
using CommonInstruments.CommonSweepAnalyzer;
using BranelorDisplayControls.Common;
using BranelorDisplayControls.SweepAnalyzerDisplay;
using BranelorDisplayControls.SweepAnalyzerParameterDisplay;
using CaldaNor;
using GalteLio.Parameter;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Utilities;
using YAXLib;

namespace CommonInstruments.CommonSweepAnalyzer
{
    public class SweepAnalyzerSettings : InstrumentSettings
    {
        /// <summary>
        /// Static and mutable, so each of these two values is shared by all settings instances.
        /// </summary>
        public static long preTrigger = 10;
        public static long postTrigger = 100;

        /// <summary>
        /// Defines if the multi layout or the single/multipage layout is active.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsMultiLinearLayout { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsMultiWellLayout { get; set; }

        /// <summary>
        /// An element missing from the XML leaves this null on load, and FromXmlString then
        /// replaces it with an empty dictionary.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        [YAXDictionary(EachPairName = "Array", KeyName = "Name", ValueName = "Offset",
            SerializeKeyAs = YAXNodeTypes.Attribute, SerializeValueAs = YAXNodeTypes.Element)]
        public Dictionary<string, int> HeadstageOffsetDictionary { get; set; }

        /// <summary>
        /// How many ROIs are available per HW channel (per array).
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 1)]
        public int NumberOfRois { get; set; }

        /// <summary>
        /// The outer key is the array name, and each RoiMap holds the per-channel ROI lists for
        /// that array.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        [YAXSerializeAs("RoisPerArray")]
        [YAXDictionary(EachPairName = "Array", KeyName = "Name", ValueName = "RoisPerChannel",
            SerializeKeyAs = YAXNodeTypes.Attribute, SerializeValueAs = YAXNodeTypes.Element)]
        public Dictionary<string, RoiMap> RoiDictionary { get; set; }

        public SweepAnalyzerDisplaySettings SweepAnalyzerDisplaySettings { get; set; }

        public SweepAnalyzerParameterDisplaySettings SweepAnalyzerParameterDisplaySettings { get; set; }

        public List<EnSweepAnalyzerParameter> AnalyzerParameters { get; set; }

        public SweepAnalyzerSettings()
        {
            SweepAnalyzerDisplaySettings = new SweepAnalyzerDisplaySettings();
            SweepAnalyzerParameterDisplaySettings = new SweepAnalyzerParameterDisplaySettings();

            // Matches the DefaultValue of 1 that is used when the element is missing from loaded
            // XML.
            NumberOfRois = 1;
            RoiDictionary = new Dictionary<string, RoiMap>();
            HeadstageOffsetDictionary = new Dictionary<string, int>();

			SetDefaultAnalyzerParameters();
		}

        public override string GetXmlString()
        {
            var serializer = new YAXSerializer(typeof(SweepAnalyzerSettings));
            return serializer.Serialize(this);
        }

        public static ResultTuple FromXmlString(string xmlSettingsNodeString, out SweepAnalyzerSettings settings)
        {
            // With this policy, warnings as well as errors are reported through the result, and
            // settings are patched only when the result is OK.
            var resultTuple = YaxSerialization.FromXmlString(xmlSettingsNodeString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);

            if (resultTuple.IsOK())
            {
                // to avoid null references
                if (settings.RoiDictionary == null)
                {
                    settings.RoiDictionary = new Dictionary<string, RoiMap>();
                }
                if (settings.HeadstageOffsetDictionary == null)
                {
                    settings.HeadstageOffsetDictionary = new Dictionary<string, int>();
                }
            }

            return resultTuple;
        }

        /// <summary>
        /// ROI index v spans (10 + 20v)·10^6 to (20 + 20v)·10^6. For example, v = 0 gives
        /// 10,000,000 to 20,000,000 and v = 1 gives 30,000,000 to 40,000,000. Multiplying by 1000L
        /// moves the arithmetic into long before the product can exceed int.
        /// </summary>
        private static Roi CreateDefaultRoi(int v)
            => new Roi((10 + 20 * v) * 1000L * 1000L,
                (20 + 20 * v) * 1000L * 1000L);

        /// <summary>
        /// This method creates the Rois for the given hwIDs.
        /// </summary>
        /// <param name="numberOfRois">Number of ROIs per Array</param>
        /// <param name="hwIDs">List of all hwIDs form all array to be created.</param>
        /// <returns>Dictionary with the ROIs per hwID</returns>
        public static Dictionary<int, List<Roi>> MakeRois(int numberOfRois, List<int> hwIDs)
        {
            var roi = new Dictionary<int, List<Roi>>();
            foreach (var hwID in hwIDs)
            {
                var roiPerHwID = new List<Roi>();

                // A numberOfRois of zero or less leaves each channel with an empty list.
                for (var j = 0; j < numberOfRois; ++j)
                {
                    roiPerHwID.Add(CreateDefaultRoi(j));
                }
                // Dictionary.Add throws ArgumentException if hwIDs contains the same ID twice.
                roi.Add(hwID, roiPerHwID);
            }
            return roi;
        }

        public void SetDefaultAnalyzerParameters()
        {
            AnalyzerParameters = new List<EnSweepAnalyzerParameter>
            {
                EnSweepAnalyzerParameter.PairedPulsePeakPeak,
                EnSweepAnalyzerParameter.PeakPeak
            };
        }

        /// <summary>
        /// Removes from or appends to the end of every list, assuming each list currently holds
        /// NumberOfRois entries. An empty list makes Last() throw InvalidOperationException.
        /// </summary>
        public void AddOrRemoveRois(int newNumberOfRois)
        {
            if (newNumberOfRois < NumberOfRois)
            {
                foreach (var roiDictionary in RoiDictionary.Values)
                {
                    foreach (var roiList in roiDictionary.RoisPerChannel.Values)
                    {
                        // Removes NumberOfRois − newNumberOfRois items. For example, going from 3
                        // to 1 runs with j = 3 and then j = 2, removing two items.
                        for (var j = NumberOfRois; j > newNumberOfRois; j--)
                        {
                            roiList.Remove(roiList.Last());
                        }
                    }
                }
            }

            if (newNumberOfRois > NumberOfRois)
            {
                foreach (var roiDictionary in RoiDictionary.Values)

                {
                    foreach (var roiList in roiDictionary.RoisPerChannel.Values)
                    {
                        // Starts at the current count, so each appended ROI gets the default
                        // window for its own index. For example, going from 1 to 2 adds
                        // CreateDefaultRoi(1).
                        for (var j = NumberOfRois; j < newNumberOfRois; j++)
                        {
                            roiList.Add(CreateDefaultRoi(j));
                        }
                    }
                }
            }

            // Stored after the lists are changed, because both loops above read the old count.
            NumberOfRois = newNumberOfRois;
        }
    }
}
