using Branelor.MeaConfigurations;
using WelraTra.Plots.Series;

namespace BranelorDisplayControls.Common
{
    /// <summary>
    /// Makes the channel layout a display arranges its channel plots by.
    /// </summary>
    public static class ChannelDisplayLayoutDescriptionFactory
    {
        /// <summary>
        /// Gets the layout of the electrodes of an array: each channel in the grid slots of its electrodes
        /// (void electrodes left out), named as its electrode.
        /// </summary>
        /// <param name="displayLayout">the display layout of the electrode array</param>
        /// <returns>the channel layout</returns>
        public static IChannelLayoutDescription GetFromElectrodeArrayLayout(DisplayElectrodeArrayLayout displayLayout)
        {
            var gridSize = displayLayout.GetLayoutGridSize();
            return new ChannelLayoutDescription(gridSize.Item1 + 1, gridSize.Item2 + 1, displayLayout.GetChannelSlotLayout(false), displayLayout.GetChannelDisplayNames(false));
        }
    }
}
