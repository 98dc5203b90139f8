namespace CyriVan.ChannelSelectControl
{
    /// <summary>
    /// A channel offered for selection: its ID and its label.
    /// </summary>
    public class ChannelElectrode : IChannelIdentifier
    {
        public int ID { get; private set; }
        public string Label { get; private set; }

        /// <summary>
        /// Both values are fixed at construction; the private setters keep them unchanged
        /// afterwards.
        /// </summary>
        public ChannelElectrode(int id, string label)
        {
            this.ID = id;
            this.Label = label;
        }
    }
}
