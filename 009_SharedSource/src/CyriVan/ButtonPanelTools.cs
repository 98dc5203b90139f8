using Branelor.MeaConfigurations;

namespace CyriVan
{
    /// <summary>
    /// Kinds and behaviours of the electrode buttons.
    /// </summary>
    public static class ButtonPanelTools
    {
        /// <summary>How a button answers a click.</summary>
        public enum EnButtonBehaviour
        {
            /// <summary>toggles between selected and unselected</summary>
            States = 0,
            /// <summary>toggles between selected and unselected, shown with the disabled state as third</summary>
            TripleStates = 1,
            /// <summary>does not answer</summary>
            DisplayOnly = 2,
            /// <summary>can only be selected</summary>
            SelectOnly = 3,
        }

        /// <summary>Kind of electrode a button stands for.</summary>
        public enum EnButtonType
        {
            /// <summary>
            /// Unknown (0) is the default for a new button and the result for electrode types that
            /// match nothing.
            /// </summary>
            Unknown = 0,
            Recording = 1,
            Reference = 2,
            Stimulation = 3,
        }

        /// <summary>
        /// The button type of an electrode type: electrodes that record are recording buttons.
        /// </summary>
        /// <param name="electrodeType">type of the electrode</param>
        /// <returns>type of its button</returns>
        public static EnButtonType ButtonTypeFromElectrodeType(MeaElectrode.EnElectrodeType electrodeType)
        {
            // An electrode that records counts as recording even if it also stimulates or is a
            // reference, so row and column selection includes it; pure stimulation electrodes are
            // left out there.
            switch (electrodeType)
            {
                case MeaElectrode.EnElectrodeType.Recording:
                case MeaElectrode.EnElectrodeType.RecordingStimulation:
                case MeaElectrode.EnElectrodeType.RecordingReference:
                    return EnButtonType.Recording;
                case MeaElectrode.EnElectrodeType.Reference:
                    return EnButtonType.Reference;
                case MeaElectrode.EnElectrodeType.Stimulation:
                    return EnButtonType.Stimulation;
                // Unlisted electrode types give Unknown instead of throwing.
                default:
                    return EnButtonType.Unknown;
            }
        }
    }
}
