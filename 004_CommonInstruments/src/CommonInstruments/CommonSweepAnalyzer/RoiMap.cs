/*
 * Holds one array's regions of interest, keyed by hardware channel ID, in a form YAXLib writes as
 * Roi elements with an HwID attribute and a ListOfRois element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using BranelorDisplayControls.Common;
using BranelorDisplayControls.SweepAnalyzerDisplay;
using BranelorDisplayControls.SweepAnalyzerParameterDisplay;
using NorneMex.Core.Instruments.Accessories;
using YAXLib;

namespace CommonInstruments.CommonSweepAnalyzer
{
    public class RoiMap
    {
        [YAXSerializeAs("Rois")]
        [YAXDictionary(EachPairName = "Roi", KeyName = "HwID", ValueName = "ListOfRois",
            SerializeKeyAs = YAXNodeTypes.Attribute, SerializeValueAs = YAXNodeTypes.Element)]
        public Dictionary<int, List<Roi>> RoisPerChannel { get; set; }

        public RoiMap()
        {
            // Starts empty so callers can add channels without a null check.
            RoisPerChannel = new Dictionary<int, List<Roi>>();
        }
    }
}
