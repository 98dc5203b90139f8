using Branelor.MeaConfigurations;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// Select Mea layout and array
    /// </summary>
    public interface IMeaSelect
    {
        /// <summary>
        /// Select a Mea layout and the array of the Mea layout in the IMea2100_Recording
        /// </summary>
        /// <param name="layout">Selected MEA layout</param>
        /// <param name="selectedArrayIndex">Selected array index</param>
        /// <param name="connectorIndex">MEA layout connector index</param>
        void SetSelectedMeaLayout(MeaLayout layout, int selectedArrayIndex, int connectorIndex);

        /// <summary>
        /// Select a MEA array, only relevant for MEA2100
        /// </summary>
        /// <param name="layout">Layout</param>
        /// <param name="arrayIndex">Array index</param>
        /// <param name="connectorIndex">MEA layout connector index</param>
        void SetSelectedMeaArray(MeaLayout layout, int arrayIndex, int connectorIndex);
    }
}
