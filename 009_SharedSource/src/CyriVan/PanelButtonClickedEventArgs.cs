namespace CyriVan
{
    /// <summary>
    /// Holds a panel button's name, checked state and channel ID; ToString puts all three into one
    /// line of text.
    /// </summary>
    public class PanelButtonClickedEventArgs
    {
        public string Name { get; set; }
        public bool Checked { get; set; }
        public int ChannelID { get; set; }

        public override string ToString()
        {
            return string.Format("Name: {0}, Checked: {1},  ChannelID {2}", Name, Checked, ChannelID);
        }

    }
}
