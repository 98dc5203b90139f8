/*
 * Plain data record pairing one electrode button's state with its array index and channel name.
 */
using Branelor.MeaConfigurations;
using WpfTools.MVVM;

namespace CyriVan
{
    public class MeaButtonStateInfo
    {
        public MeaButtonStateInfo()
        {
        }
        public ButtonPanelItem.EnMeaButtonState ButtonState { get; set; }
        public int          ArrayIndex      { get; set; }
        public string       ChannelName     { get; set; }
    }
}
