using System.Collections.Generic;
using System.Collections.ObjectModel;
using WelraTra.Plots.Series;
using WpfTools.MVVM;

namespace CyriVan.ChannelSelectControl
{
    /// <summary>
    /// Base of the view models in which the user picks channels out of the selected channels of a layout.
    /// </summary>
    public class ChannelSelectControlViewModelBase : ViewModelBase
    {
        protected ObservableCollection<ChannelElectrode> electrodes;

        /// <summary>
        /// The channels offered for selection.
        /// </summary>
        public ObservableCollection<ChannelElectrode> Electrodes
        {
            get { return this.electrodes; }
        }

        public ChannelSelectControlViewModelBase()
        {
            this.electrodes = new ObservableCollection<ChannelElectrode>();
        }

        /// <summary>
        /// Offers the channels of the layout that are selected, in the order of the layout, with their display names.
        /// </summary>
        /// <param name="channelLayoutDescription">layout of the input channels</param>
        /// <param name="selectedChannelIDs">IDs of the selected channels</param>
        public void SetLayout(IChannelLayoutDescription channelLayoutDescription, List<int> selectedChannelIDs)
        {
            // Clearing first makes each call replace the offered channels rather than add to them.
            this.electrodes.Clear();
            // Looping over the layout, not the selected IDs, keeps layout order; selected IDs
            // missing from the layout are dropped, and duplicates in the list add nothing.
            foreach (int id in channelLayoutDescription.Channels)
            {
                if (selectedChannelIDs.Contains(id))
                {
                    this.electrodes.Add(new ChannelElectrode(id, channelLayoutDescription.GetDisplayNameOfChannel(id)));
                }
            }
            // Raised once after the whole rebuild, on top of the collection's own change
            // notifications.
            this.OnChanged("Electrodes");
        }
    }
}
