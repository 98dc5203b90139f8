using System.Collections.ObjectModel;
using WpfTools.MVVM;

namespace GalteLio.Layout;

/// <summary>
/// Describes available layout items that have been identified in the current application environment
/// </summary>
public class MeaGuiItems : ViewModelBase
{
    public ObservableCollection<MeaGuiItem> MeaItemCollection { get; }
    public int NumberOfElectrodeChannels { get; set; }

    public int Count => MeaItemCollection.Count;

    public MeaGuiItems()
    {
        MeaItemCollection = new ObservableCollection<MeaGuiItem>();
    }

    /// <summary>
    /// Adds avalable layout item to collection
    /// </summary>
    /// <param name="availableMeaID"></param>
    public void Add((string meaID, string meaName, string meaImage) availableMeaID, int numberOfChannels = 0)
    {
        MeaGuiItem currMeaItem = new MeaGuiItem(availableMeaID);
        MeaItemCollection.Add(currMeaItem);
        // Every Add overwrites the channel count, so it holds the value passed with the most
        // recent item; leaving out the argument resets it to 0.
        NumberOfElectrodeChannels = numberOfChannels;
    }

    /// <summary>
    /// Removes all layout items from collection
    /// </summary>
    public void Clear()
    {
        MeaItemCollection.Clear();
        // Clearing resets the channel count together with the items.
        NumberOfElectrodeChannels = 0;
    }

    /// <summary>
    /// Query layout collection for specified MEA ID
    /// </summary>
    /// <param name="meaID"></param>
    /// <returns></returns>
    public MeaGuiItem FindMea(string meaID)
    {
        // Linear search by ordinal string comparison. It returns the first match, or null if
        // nothing matches. Add accepts duplicate IDs, so later duplicates are never returned.
        foreach (MeaGuiItem currMeaItem in MeaItemCollection)
        {
            if (currMeaItem.MeaID.MeaID == meaID)
            {
                return currMeaItem;
            }
        }

        return null;
    }
}
