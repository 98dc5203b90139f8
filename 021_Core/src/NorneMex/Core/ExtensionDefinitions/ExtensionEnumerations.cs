/*
 * Converts the device, palette, cardinality and operation-mode enums nested here to and from text.
 * Device categories are written as their member name, except Invalid, which is written as the
 * lowercase "invalid"; palette categories use spaced display names such as "Data Sources". Each
 * parser matches exact, case-sensitive text and returns a fallback member instead of throwing, so
 * text that does not round-trip quietly becomes a different value. The device and palette parsers
 * also write a trace error for text they don't match.
 */
using System.Diagnostics;

namespace NorneMex.Core.ExtensionDefinitions
{
    public class ExtensionEnumerations
    {
        /// <summary>
        /// None is an alias of Invalid (both are 0), so a cardinality of None is written by
        /// GetCardinalityString as "unknown".
        /// </summary>
        public enum InstrumentCardinality { Invalid, Single, Multiple, None = Invalid };

        /// <summary>
        /// DataSource is spelled out instead of using ToString because Explorer, Source and
        /// PlotInstruments share its value, and Enum.ToString does not specify which of several
        /// names for one value it returns. A value outside the members, such as a cast integer, is
        /// traced and gives "unknown", which ParseDeviceCategoryString turns into Invalid.
        /// </summary>
        public static string GetDeviceCategoryString(DeviceCategory cat)
        {
            switch (cat)
            {
                case DeviceCategory.Invalid:
                    return "invalid";
                case DeviceCategory.DataSource:
                    return "DataSource";
                case DeviceCategory.DataAcquisition:
                case DeviceCategory.Replayer:
                case DeviceCategory.StimulatorMEA2100:
                case DeviceCategory.StimulatorME2100Scu:
                case DeviceCategory.StimulatorW2100:
                case DeviceCategory.Stimulator:
                case DeviceCategory.MotionTracker:
                case DeviceCategory.LiquidHandling:
                case DeviceCategory.Other:
                case DeviceCategory.None:
                case DeviceCategory.Rack:
                case DeviceCategory.VideoPlayer:
                case DeviceCategory.ExchangeInstruments:
                case DeviceCategory.AlgorithmInstruments:
                case DeviceCategory.CommunicationInstruments:
                case DeviceCategory.ComplexMaths:
                    return cat.ToString();
                default:
                    Trace.TraceError("GetDeviceCategoryString: " + cat);
                    return "unknown";
            }
        }

        /// <summary>
        /// "invalid" must be lowercase to give Invalid. Any other unmatched text, including
        /// "Invalid" or an alias name such as "Explorer", is traced and also gives Invalid. Both
        /// null and "None" give None.
        /// </summary>
        public static DeviceCategory ParseDeviceCategoryString(string deviceCategoryString)
        {
            switch (deviceCategoryString)
            {
                case "invalid":
                    return DeviceCategory.Invalid;
                case "DataAcquisition":
                    return DeviceCategory.DataAcquisition;
                case "Replayer":
                    return DeviceCategory.Replayer;
                case "DataSource":
                    return DeviceCategory.DataSource;
                case "StimulatorMEA2100":
                    return DeviceCategory.StimulatorMEA2100;
                case "StimulatorME2100Scu":
                    return DeviceCategory.StimulatorME2100Scu;
                case "StimulatorW2100":
                    return DeviceCategory.StimulatorW2100;
                case "Stimulator":
                    return DeviceCategory.Stimulator;
                case "MotionTracker":
                    return DeviceCategory.MotionTracker;
                case "LiquidHandling":
                    return DeviceCategory.LiquidHandling;
                case "Other":
                    return DeviceCategory.Other;
                case "Rack":
                    return DeviceCategory.Rack;
                case "VideoPlayer":
                    return DeviceCategory.VideoPlayer;
                case "ExchangeInstruments":
                    return DeviceCategory.ExchangeInstruments;
                case "AlgorithmInstruments":
                    return DeviceCategory.AlgorithmInstruments;
                case "CommunicationInstruments":
                    return DeviceCategory.CommunicationInstruments;
                case "ComplexMaths":
                    return DeviceCategory.ComplexMaths;
                case "None":
                case null:
                    return DeviceCategory.None;
                default:
                    Trace.TraceError("ParseDeviceCategoryString: " + deviceCategoryString);
                    return DeviceCategory.Invalid;
            }
        }

        /// <summary>
        /// Produces the names that ParsePaletteCategoryString reads back. OtherDevices and
        /// PrototypingSoftware have no case, so they give "Unknown category", which the parser maps
        /// to Unknown with a trace. Alias members print as the member they share a value with; for
        /// example, PlotInstruments prints "Video".
        /// </summary>
        public static string GetPaletteCategoryDisplayString(PaletteCategory cat)
        {
            switch (cat)
            {
                case PaletteCategory.Unknown:
                    return "Unknown";
                case PaletteCategory.DataSources:
                    return "Data Sources";
                case PaletteCategory.General:
                    return "General";
                case PaletteCategory.Stimulators:
                    return "Stimulators";
                case PaletteCategory.MotionTrackers:
                    return "Motion Trackers";
                case PaletteCategory.Recorder:
                    return "Recorder";
                case PaletteCategory.Neuro:
                    return "Neuro";
                case PaletteCategory.ThirdParty:
                    return "Third Party";
                case PaletteCategory.Video:
                    return "Video";
                default:
                    return "Unknown category";
            }
        }

        public static PaletteCategory ParsePaletteCategoryString(string paletteCategoryString)
        {
            switch (paletteCategoryString)
            {
                case "Unknown":
                    return PaletteCategory.Unknown;
                case "Data Sources":
                    return PaletteCategory.DataSources;
                case "General":
                    return PaletteCategory.General;
                case "Stimulators":
                    return PaletteCategory.Stimulators;
                case "Motion Trackers":
                    return PaletteCategory.MotionTrackers;
                case "Recorder":
                    return PaletteCategory.Recorder;
                case "Neuro":
                    return PaletteCategory.Neuro;
                case "Third Party":
                    return PaletteCategory.ThirdParty;
                case "Video":
                    return PaletteCategory.Video;
                default:
                    Trace.TraceError("ParsePaletteCategoryString: " + paletteCategoryString);
                    return PaletteCategory.Unknown;
            }
        }

        /// <summary>
        /// Only Single and Multiple print their names; Invalid, which None also reaches, prints
        /// "unknown".
        /// </summary>
        public static string GetCardinalityString(InstrumentCardinality card)
        {
            switch (card)
            {
                case InstrumentCardinality.Single:
                case InstrumentCardinality.Multiple:
                    return card.ToString();
                default:
                    return "unknown";
            }
        }

        /// <summary>
        /// Any text other than "Single", including null and "unknown", returns Multiple, so writing
        /// Invalid and reading it back yields Multiple.
        /// </summary>
        public static InstrumentCardinality ParseCardinalityString(string cardinalityString)
        {
            switch (cardinalityString)
            {
                case "Single":
                    return InstrumentCardinality.Single;
                case "Multiple":
                    return InstrumentCardinality.Multiple;
                default:
                    return InstrumentCardinality.Multiple;
            }
        }

        public enum OperationMode
        {
            Experimenter,
            Analyzer
        };

        /// <summary>
        /// Any value other than Analyzer, including an out-of-range cast, prints as "Experimenter".
        /// </summary>
        public static string GetOperationModeString(OperationMode opMode)
        {
            switch (opMode)
            {
                case OperationMode.Experimenter:
                    return "Experimenter";
                case OperationMode.Analyzer:
                    return "Analyzer";
                default:
                    return "Experimenter";
            }
        }

        /// <summary>
        /// Members take the implicit values 0 to 17 in declaration order, so inserting one shifts
        /// the number of every later member.
        /// </summary>
        public enum DeviceCategory
        {
            Invalid,
            DataAcquisition,
            Replayer,
            DataSource,
            StimulatorMEA2100,
            StimulatorME2100Scu,
            StimulatorW2100,
            Stimulator,
            MotionTracker,
            LiquidHandling,
            Other,
            None,
            Rack,
            VideoPlayer,
            ExchangeInstruments,
            AlgorithmInstruments,
            CommunicationInstruments,
            ComplexMaths,

            // the explorers declare DeviceCategory = "DataSource"; the analyzer's explorer palette names it PlotInstruments
            Explorer = DataSource,
            /// <summary>
            /// Source, like Explorer and PlotInstruments, is an alias with DataSource's value 3. A
            /// switch can't have separate cases for these names, and they all print as
            /// "DataSource".
            /// </summary>
            Source = DataSource,
            PlotInstruments = DataSource
        };

        /// <summary>
        /// The implicit values run from 0 (Unknown) to 10 (PrototypingSoftware); the three trailing
        /// members are aliases, not new categories.
        /// </summary>
        public enum PaletteCategory
        {
            Unknown,
            DataSources,
            Neuro,
            General,
            Recorder,
            Stimulators,
            MotionTrackers,
            OtherDevices,
            ThirdParty,
            Video,
            PrototypingSoftware,

            // the explorers declare PaletteCategory = "Data Sources"
            Explorer = DataSources,
            /// <summary>
            /// Recorders shares value 4 with Recorder, so both display as "Recorder".
            /// </summary>
            Recorders = Recorder,

            // the video players declare PaletteCategory = "Video"; the analyzer's video palette names it PlotInstruments
            PlotInstruments = Video
        };
    }
}
