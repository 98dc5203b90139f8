using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Branelor.DataStream
{
    /// <summary>
    /// Management class of stream items. The class can manage all items of type InfoBase.
    /// </summary>
    /// <typeparam name="T">Item type.</typeparam>
    /// <remarks>Version: 1.0.0 Date: 2015.09.17</remarks>
    public class StreamItems<T> : IEnumerable<T> where T : InfoBase, new()
    {
        private const string name = "StreamItems";
        private const int writeVersion = 1;

        /// <summary>
        /// Keyed by item ID. Add and AddRange ignore IDs already present, while the indexer
        /// replaces them.
        /// </summary>
        private Dictionary<int, T> items { get; set; }
        public event Action EvtState;

        /// <summary>
        /// Set true to enable notification for state change.
        /// </summary>
        public bool Notify { get; set; }

        /// <summary>
        /// Return the number of channels.
        /// </summary>
        public int Count
        {
            get { return items.Count; }
            private set { ; }
        }

        /// <summary>
        /// Check if the ID was found in the items array.
        /// </summary>
        /// <param name="id">ID to search.</param>
        /// <returns></returns>
        public bool Contains(int id)
        {
            return items.ContainsKey(id);
        }

        /// <summary>
        /// An ID already present is skipped silently and raises no event.
        /// </summary>
        public void Add(T info)
        {
            if (!items.ContainsKey(info.ID))
            {
                items.Add(info.ID, info);

                if (Notify)
                {
                    if (EvtState != null)
                        EvtState();
                }
            }
        }

        /// <summary>
        /// Fires EvtState once after the whole batch, even if every ID was already present or the
        /// list was empty.
        /// </summary>
        public void AddRange(List<T> infos)
        {
            foreach (T item in infos)
            {
                if (items.ContainsKey(item.ID))
                    continue;

                items.Add(item.ID, item);
            }

            if (Notify)
            {
                if (EvtState != null)
                    EvtState();
            }
        }

        /// <summary>
        /// Keys are copied first because removing entries while enumerating the dictionary's own
        /// key collection throws. The event fires even when the collection was already empty.
        /// </summary>
        public void Clear()
        {
            var itemList = new List<int>(items.Keys);
            foreach (int idx in itemList)
                items.Remove(idx);
            
            if (Notify)
            {
                if (EvtState != null)
                    EvtState();
            }
        }

        /// <summary>
        /// The event fires only when an item was actually removed.
        /// </summary>
        public void Remove(int id)
        {
            if (items.ContainsKey(id))
            {
                if (items.Remove(id))
                {
                    if (Notify)
                    {
                        if (EvtState != null)
                            EvtState();
                    }
                }
            }
        }

        /// <summary>
        /// Matching is by ID alone, so a different instance with the same ID removes the stored
        /// one.
        /// </summary>
        public void Remove(T info)
        {
            if (items.ContainsKey(info.ID))
            {
                if (items.Remove(info.ID))
                {
                    if (Notify)
                    {
                        if (EvtState != null)
                            EvtState();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the item reference.
        /// </summary>
        /// <param name="id">Item ID</param>
        /// <returns>Item reference</returns>
        public T GetItem(int id)
        {
            // Returns null for an unknown ID, whereas the indexer throws KeyNotFoundException.
            if (items.ContainsKey(id) == true)
                return items[id];

            return null;
        }

        /// <summary>
        /// Returns a copy of the item.
        /// </summary>
        /// <param name="id">Item ID</param>
        /// <returns>Item copy</returns>
        public T CopyItem(int id)
        {
            if (items.ContainsKey(id) == true)
            {
                T item = new T();
                item.Copy((InfoBase)items[id]);
                return item;
            }

            return null;
        }

        /// <summary>
        /// Returns a dictionary of all items with the type InfoBase
        /// </summary>
        /// <returns>Dictionary of all items</returns>
        public Dictionary<int, T> GetItems()
        {
            // Returns the live dictionary, so changes made through it raise no EvtState.
            return items;
        }

        /// <summary>
        /// Returns a list of all item IDs.
        /// </summary>
        /// <returns>List of IDs</returns>
        public List<int> GetIDs()
        {
            return new List<int>(items.Keys);
        }

        /// <summary>
        /// Returnrs a list of all group indices found in the list of items.
        /// </summary>
        /// <returns></returns>
        public List<int> GetGroupIDs()
        {
            // Group IDs appear in dictionary enumeration order. The list lookup makes this
            // quadratic in the number of groups.
            List<int> groupIDs = new List<int>();
            foreach (var item in items.Values)
            {
                InfoBase info = (InfoBase)item;
                if (groupIDs.Contains(info.GroupID) == false)
                    groupIDs.Add(info.GroupID);
            }

            return groupIDs;
        }

        /// <summary>
        /// Returns a list of item references of a group.
        /// </summary>
        /// <param name="groupID">Group ID</param>
        /// <returns>List of item references</returns>
        public List<T> GetItems(int groupID)
        {
            List<T> group = new List<T>();

            foreach (T info in items.Values)
            {
                if (info.GroupID == groupID)
                    group.Add(info);
            }

            return group;
        }

        /// <summary>
        /// Returns a list of all IDs of a group.
        /// </summary>
        /// <param name="groupID">Group ID</param>
        /// <returns>List of item IDs</returns>
        public List<int> GetIDs(int groupID)
        {
            List<int> items = new List<int>();

            foreach (T info in this.items.Values)
            {
                if (info.GroupID == groupID)
                    items.Add(info.ID);
            }

            return items;
        }

        /// <summary>
        /// Constructor defines the internal state data.
        /// </summary>
        public StreamItems()
        {
            Notify = true;
            items = new Dictionary<int, T>();
        }

        /// <summary>
        /// Get throws for an unknown ID. Set adds or replaces, and always notifies.
        /// </summary>
        public T this[int id]
        {
            get { return items[id]; }
            set
            {
                if (items.ContainsKey(id))
                {
                    items[id] = value;
                }
                else
                {
                    items.Add(id, value);
                }

                if (Notify)
                {
                    if (EvtState != null)
                        EvtState();
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public System.Collections.Generic.IEnumerator<T> GetEnumerator()
        {
            // The cast succeeds because the value collection's enumerator implements
            // IEnumerator<T>.
            return (System.Collections.Generic.IEnumerator<T>)items.Values.GetEnumerator();
        }

        /// <summary>
        /// Write information by the XmlWriter class.
        /// </summary>
        /// <param name="writer">XmlWriter interface data reference.</param>
        public void Write(XmlWriter writer)
        {
            // Produces StreamItems(Version) > Items(Count) > one element per item. Read relies on
            // Count to know how many item elements follow.
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteStartElement("Items");
            writer.WriteAttributeString("Count", items.Count.ToString());

            foreach (T item in items.Values)
            {
                item.Write(writer);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Read configuration installed by the XmlReader class.
        /// </summary>
        /// <param name="reader">XmlReader interface data reference.</param>
        public void Read(XmlReader reader)
        {
            reader.Read();
            // Moves the reader past whitespace and comments to the first content node. The
            // returned flag is not used.
            reader.IsStartElement();

            if (name == reader.Name)
            {
                string version = reader.GetAttribute("Version");
                // The version is parsed only to reject a non-integer value, which throws
                // FormatException.
                if (version != null)
                    int.Parse(version);

                // Clear items
                items.Clear();
            }
            else
                throw new FieldAccessException("Cannot read StreamItems");

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement &&
                    reader.Name == name)
                    break;

                // A collection written with no items gives an empty Items element, which this
                // check skips, so the result stays empty.
                if ((reader.NodeType == XmlNodeType.Element) &&
                     (!reader.IsEmptyElement) &&
                     ("Items" == reader.Name))
                {
                    // A missing Count throws. A duplicate ID among the read items makes
                    // Dictionary.Add throw. Reading never raises EvtState.
                    int itemCount = int.Parse(reader.GetAttribute("Count"));

                    for (int idx = 0; idx < itemCount; idx++)
                    {
                        T item = new T();
                        item.Read(reader);
                        items.Add(item.ID, item);
                    }
                }
            }
        }
    }
}
