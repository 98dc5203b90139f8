/*
 * Declares the read-only ID and label a selectable channel exposes.
 */
namespace CyriVan.ChannelSelectControl
{
    public interface IChannelIdentifier
    {
        int ID { get; }
        string Label { get; }
    }
}
