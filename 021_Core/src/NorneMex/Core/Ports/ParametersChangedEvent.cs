namespace NorneMex.Core.Ports
{
    using System.Collections.Generic;

    using Streams;

    /// <summary>
    /// This class will be defined for every hardware configuration that can change as a result of processing the StreamSettings of the outPort to which the port is attempting to connect.
    /// Currently, we only use the HardwareIdList because that is the only hardware configuration that can change as a result of StreamSettings.
    /// </summary>
    public class ChannelChangedActionInfo
    {
        public List<int> SelectedChannelsAdded { get; private set; }
        public List<int> SelectedChannelsRemoved { get; private set; }

        public ChannelChangedActionInfo(
            List<int> selectedChannelsAdded,
            List<int> selectedChannelsRemoved)
        {
            // Both lists are stored by reference, not copied, so later changes by the caller show
            // through here. Neither is checked for null.
            this.SelectedChannelsAdded = selectedChannelsAdded;
            this.SelectedChannelsRemoved = selectedChannelsRemoved;
        }
    }
}
