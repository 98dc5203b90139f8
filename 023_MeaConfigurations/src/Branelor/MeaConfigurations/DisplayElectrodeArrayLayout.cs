/*
 * Groups electrodes by hardware ID so a display can map channels to grid positions and back.
 * AddElectrode fills the dictionary. The lookup methods scan it in enumeration order and return
 * the first match or -1. GetChannelSlotLayout and GetChannelDisplayNames turn it into per-channel
 * positions and names, optionally keeping void electrodes. ChangeArrayIndex asks a MeaLayout to
 * move every electrode to another array, then rebuilds the grouping from the electrodes' hardware
 * IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.MeaConfigurations
{
    /// <summary>
    /// View of the electrodes within an array (or across multiple arrays) for a specific layout
    /// 
    /// </summary>
    public class DisplayElectrodeArrayLayout
    {
        /// <summary>
        /// Maps each hardware ID to the electrodes that share it. Every list holds at least one
        /// electrode, because an entry is only ever created together with its first electrode.
        /// </summary>
        private Dictionary<int, List<MeaElectrode>> ArrayLayout { get; set; }   // e.g. numChannelsInArray = 16;  (A-P)
        /// <summary>
        /// Counts hardware IDs, not electrodes.
        /// </summary>
        public int Count => ArrayLayout.Count;                                  // e.g. Count = 1 electrodeArray
        public int DisplayLayoutRows { get; set; }                              // e.g. 4;  (one electrode array)
        public int DisplayLayoutColumns { get; set; }                           // e.g. 4;  (one electrode array)

        public DisplayElectrodeArrayLayout()
        {
            ArrayLayout = new Dictionary<int, List<MeaElectrode>>();
        }

        /// <summary>
        /// Several electrodes may share one hardware ID; they are kept in the order added.
        /// </summary>
        public void AddElectrode(int hardwareID, MeaElectrode electrode)
        {
            if (!ArrayLayout.ContainsKey(hardwareID))
            {
                ArrayLayout.Add(hardwareID, new List<MeaElectrode>());
            }
            ArrayLayout[hardwareID].Add(electrode);
        }

        /// <summary>
        /// Returns the corresponding hardware ID to the given row colum pair
        /// </summary>
        /// <returns></returns>
        public int GetHwIDFromRowColumn(int row, int col)
        {
            // Void electrodes are matched too. If two hardware IDs have an electrode at the same
            // cell, the one enumerated first wins.
            foreach (KeyValuePair<int, List<MeaElectrode>> electrodes in ArrayLayout)
            {
                foreach (MeaElectrode electrode1 in electrodes.Value)
                {
                    if (electrode1.GridRow == row && electrode1.GridColumn == col)
                    {
                        return electrodes.Key;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the corresponding list of row column pairs for the slot layout of the array
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, List<Tuple<int, int>>> GetChannelSlotLayout(bool alsoForVoid)
        {
            Dictionary<int, List<Tuple<int, int>>> result = new Dictionary<int, List<Tuple<int, int>>>();
            foreach (KeyValuePair<int, List<MeaElectrode>> channel in ArrayLayout)
            {
                // Every hardware ID gets a key, so a channel whose electrodes are all void yields
                // an empty list when alsoForVoid is false.
                result.Add(channel.Key, new List<Tuple<int, int>>());
                foreach (MeaElectrode electrode in channel.Value)
                {
                    if (electrode.ElectrodeType == MeaElectrode.EnElectrodeType.Void)
                    {
                        if (alsoForVoid)
                        {
                            result[channel.Key].Add(Tuple.Create(electrode.GridRow, electrode.GridColumn));
                        }
                    } 
                    else
                    {
                        result[channel.Key].Add(Tuple.Create(electrode.GridRow, electrode.GridColumn));
                    }

                }
            }
            return result;
        }

        /// <summary>
        /// Returns dictionary of hw ID to display name for
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, string> GetChannelDisplayNames(bool alsoForVoid)
        {
            Dictionary<int, string> result = new Dictionary<int, string>();
            foreach (var arrayElectrode in ArrayLayout)
            {
                // Only the first electrode of each hardware ID decides both the void check and the
                // name; indexing is safe because the lists are never empty.
                MeaElectrode electrode = arrayElectrode.Value[0];
                if (electrode.ElectrodeType == MeaElectrode.EnElectrodeType.Void)
                {
                    if (alsoForVoid)
                    {
                        result[arrayElectrode.Key] = electrode.Name;
                    }
                }
                else
                {
                    result[arrayElectrode.Key] = electrode.Name;
                }
            }
            return result;
        }

        /// <summary>
        /// returns Tuple of grid rows and grid columns required for this layout
        /// </summary>
        /// <returns></returns>
        public Tuple<int, int> GetLayoutGridSize()
        {
            // Returns the highest zero-based row and column, not counts. Void electrodes are
            // ignored, and the display size can raise the result: electrodes up to row 3 and
            // column 2, with DisplayLayoutRows 6 and DisplayLayoutColumns 4, give (5, 3). With no
            // non-void electrode and both display sizes 0, the result is (-1, -1).
            int row = -1;
            int col = -1;
            foreach (KeyValuePair<int, List<MeaElectrode>> electrodes in ArrayLayout)
            {
                foreach (MeaElectrode electrode1 in electrodes.Value)
                {
                    if (electrode1.ElectrodeType != MeaElectrode.EnElectrodeType.Void)
                    {
                        int r = electrode1.GridRow;
                        int c = electrode1.GridColumn;
                        if (r > row)
                        {
                            row = r;
                        }
                        if (c > col)
                        {
                            col = c;
                        }
                    }
                }
            }
            return Tuple.Create(
                System.Math.Max(row, DisplayLayoutRows - 1),
                System.Math.Max(col, DisplayLayoutColumns - 1)
            );
        }

        /// <summary>
        /// Returns -1 when no electrode has the ID; otherwise the first match in enumeration order
        /// wins.
        /// </summary>
        public int GetHwIDFromElectrodeID(int electrodeID)
        {
            foreach (KeyValuePair<int, List<MeaElectrode>> channel in ArrayLayout)
            {
                foreach (MeaElectrode electrode in channel.Value)
                {
                    if (electrode.ID == electrodeID)
                    {
                        return channel.Key;
                    }
                }
            }
            return -1;
        }

        public void ChangeArrayIndex(int arrayIndex, MeaLayout meaLayout)
        {
            // Electrodes are collected first and regrouped afterwards, so ArrayLayout is never
            // changed while it is being enumerated. Each HardwareID is read only after
            // ChangeArrayForElectrode has run, so the new keys follow any change that call makes.
            Dictionary<int, List<MeaElectrode>> newLayout = new Dictionary<int, List<MeaElectrode>>();
            List<Tuple<int, MeaElectrode>> changedElectrodes = new List<Tuple<int, MeaElectrode>>();
            foreach (var channel in ArrayLayout)
            {
                foreach (var oldElectrode in channel.Value)
                {
                    meaLayout.ChangeArrayForElectrode(oldElectrode, arrayIndex);
                    changedElectrodes.Add(Tuple.Create(oldElectrode.ID, oldElectrode));
                }
            }
            // Electrodes that end up with the same hardware ID are merged into one list.
            foreach (var changedElectrode in changedElectrodes)
            {
                if (newLayout.ContainsKey(changedElectrode.Item2.HardwareID))
                {
                    newLayout[changedElectrode.Item2.HardwareID].Add(changedElectrode.Item2);
                }
                else
                {
                    List<MeaElectrode> electrodes = new List<MeaElectrode>();
                    electrodes.Add(changedElectrode.Item2);
                    newLayout.Add(changedElectrode.Item2.HardwareID, electrodes);
                }
            }
            ArrayLayout = newLayout;
        }
    }
}
