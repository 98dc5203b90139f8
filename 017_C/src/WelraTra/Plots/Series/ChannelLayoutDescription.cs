/*
 * Holds a grid's row and column count, the (row, column) slots that each channel id occupies, and
 * a display name for each channel. The full constructor checks and deep-copies the slot lists,
 * while SetAllData stores the given dictionaries by reference. The parameterless constructor
 * leaves both dictionaries null, so the lookups need SetAllData first; ToString is the only member
 * that handles a null slot layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace WelraTra.Plots.Series
{
    public class ChannelLayoutDescription : IChannelLayoutDescription
    {
        public ChannelLayoutDescription()
        {
        }

        public ChannelLayoutDescription(int rows, int cols, Dictionary<int,List<Tuple<int,int>>> channelSlotLayout, Dictionary<int,string> channelDisplayNames = null)
        {
            this.rows = rows;
            this.cols = cols;
            //Preconditions...
            this.channelSlotLayout = new Dictionary<int, List<Tuple<int, int>>>();
            this.channelDisplayNames = new Dictionary<int, string>();
            foreach(var item in channelSlotLayout)
            {
                // Each channel gets a fresh list and fresh tuples, so the caller's lists are not
                // shared.
                this.channelSlotLayout.Add(item.Key, new List<Tuple<int, int>>());
                foreach (var slot in item.Value)
                {
                    if (slot.Item1 > rows)
                    {
                        throw new IndexOutOfRangeException(string.Format("Channel layout has more rows than given maximal row (maximal rows {0}, found row of channel {1}",
                            this.rows, slot.Item1));
                    }
                    if (slot.Item2 > cols)
                    {
                        throw new IndexOutOfRangeException(string.Format("Channel layout has more columns than given maximal cols (maximal cols {0}, found col of channel {1}",
                            this.cols, slot.Item2));
                    }
                    this.channelSlotLayout[item.Key].Add(new Tuple<int,int>(slot.Item1, slot.Item2));
                }
            }

            // Given names are copied as they are; a channel without an entry later gets an empty
            // string from GetDisplayNameOfChannel. Without names, each channel id's decimal text
            // becomes its name.
            if (channelDisplayNames != null)
            {
                foreach (var item in channelDisplayNames)
                {
                    this.channelDisplayNames[item.Key] = item.Value;
                }
            }
            else
            {
                foreach (var item in channelSlotLayout.Keys)
                {
                    this.channelDisplayNames[item] = item.ToString();
                }
            }
        }

        public void SetAllData(int rows, int cols, Dictionary<int, List<Tuple<int, int>>> channelSlotLayout, Dictionary<int, string> channelDisplayNames = null)
        {
            this.rows = rows;
            this.cols = cols;
            this.channelSlotLayout = channelSlotLayout;
            // Null names default to each key's text; if the slot layout is null as well, the names
            // stay null.
            this.channelDisplayNames = channelDisplayNames ?? channelSlotLayout?.Keys.ToDictionary(key => key, key => key.ToString());
        }

        public int Rows
        {
            get { return this.rows; }
        }
        private int rows;

        public int Cols
        {
            get { return this.cols; }
        }

        private int cols;

        public List<int> Channels
        {
            get
            {
                // A new list on each call, in the dictionary's enumeration order.
                return this.channelSlotLayout.Keys.ToList();
            }
        }

        public string GetDisplayNameOfChannel(int channel)
        {
            if (this.channelDisplayNames.ContainsKey(channel))
            {
                return this.channelDisplayNames[channel];
            }
            return string.Empty;
        }
        private Dictionary<int, List<Tuple<int, int>>> channelSlotLayout;
        private Dictionary<int, string> channelDisplayNames;


        public bool ContainsChannel(int channel)
        {
            return this.channelSlotLayout.ContainsKey(channel);
        }

        public List<Tuple<int,int>> GetSlotOfChannel(int channel)
        {
            if (this.channelSlotLayout.ContainsKey(channel))
            {
                // The stored list itself is returned, so changing it changes the layout; an
                // unknown channel gets a new empty list.
                return this.channelSlotLayout[channel];
            }
            return new List<Tuple<int, int>>();
        }

        /// <summary>
        /// x is a row and y a column. Every slot of every channel is scanned; if two channels share
        /// a slot, the one the dictionary enumerates first wins.
        /// </summary>
        public int? GetChannelForSlot(int x, int y)
        {
            foreach (var item in this.channelSlotLayout)
            {
                if (item.Value.Any(item2 => item2.Item1 == x && item2.Item2 == y))
                {
                    return item.Key;
                }
            }
            return null;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Rows: ").Append(this.rows).Append(Environment.NewLine);
            builder.Append("Cols: ").Append(this.cols).Append(Environment.NewLine);
            if (this.channelSlotLayout != null)
            {
                // One line per slot, giving the id, the display name and (row, column).
                foreach (var item in this.channelSlotLayout)
                {
                    var channelId = item.Key;
                    foreach (var tuple in item.Value)
                    {
                        builder.Append(channelId.ToString()).Append(" - ").Append(this.channelDisplayNames[channelId]).Append(": ");
                        builder.Append("(").Append(tuple.Item1).Append(", ").Append(tuple.Item2).Append(")").Append(Environment.NewLine);
                    }
                }
            }
            else
            {
                builder.Append("Slots: empty").Append(Environment.NewLine);
            }
            return builder.ToString();
        }
    }
}
