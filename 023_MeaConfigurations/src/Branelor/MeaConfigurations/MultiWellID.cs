/*
 * Identifies an electrode by the array it belongs to and its electrode number, and also keeps the
 * array ID it was created with. Equality and ordering use only ArrayID and ElectrodeID, so two IDs
 * that differ only in OriginalArrayID compare as equal.
 */
using System;


namespace Branelor.MeaConfigurations
{
    public class MultiWellID : IEquatable<MultiWellID>, IComparable<MultiWellID>
    {
        public int ArrayID { get; private set; }
        public int OriginalArrayID { get; private set; }
        public int ElectrodeID { get; private set; }

        public MultiWellID()
        {
        }

        public MultiWellID Copy()
        {
            MultiWellID multiWellId = new MultiWellID();
            multiWellId.ArrayID = this.ArrayID;
            multiWellId.OriginalArrayID = this.OriginalArrayID;
            multiWellId.ElectrodeID = this.ElectrodeID;
            return multiWellId;
        }

        public MultiWellID(int arrayIndex, int electrodeID, int originalArrayID)
        {
            this.ArrayID = arrayIndex;
            this.ElectrodeID = electrodeID;
            this.OriginalArrayID = originalArrayID;
        }

        /// <summary>
        /// Without an explicit original, OriginalArrayID starts equal to the array index.
        /// </summary>
        public MultiWellID(int arrayIndex, int electrodeID)
        {
            this.ArrayID = arrayIndex;
            this.ElectrodeID = electrodeID;
            this.OriginalArrayID = arrayIndex;
        }

        /// <summary>
        /// other must not be null, since its members are read directly.
        /// </summary>
        public bool Equals(MultiWellID other)
        {
            return this.ArrayID == other.ArrayID && this.ElectrodeID == other.ElectrodeID;
        }

        /// <summary>
        /// Orders by array first, then electrode, so (1, 5) sorts before (2, 0) and (2, 3) before
        /// (2, 7).
        /// </summary>
        public int CompareTo(MultiWellID other)
        {
            if (this.ArrayID < other.ArrayID)
            {
                return -1;
            }
            else if (this.ArrayID > other.ArrayID)
            {
                return 1;
            }
            else
            {
                return this.ElectrodeID.CompareTo(other.ElectrodeID);
            }
        }
    }
}
