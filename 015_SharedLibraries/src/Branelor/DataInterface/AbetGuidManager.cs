using System;

namespace Branelor.DataInterface
{
    /// <summary>
    /// The GUIDs of the event streams read from a Campden ABET file are fix: one per event name index.
    /// </summary>
    public static class AbetGuidManager
    {
        /// <summary>
        /// Gets the GUID of the event stream of an ABET event name.
        /// </summary>
        /// <param name="index"> index of the event name in the ABET file </param>
        /// <returns> the GUID </returns>
        public static Guid GetGuidForAbetChannel(int index)
        {
            // Only the first field varies: index 3 gives a GUID starting 00000003, so equal
            // indexes give equal GUIDs.
            return new Guid(index, 0x4ABE, 0x7E57, 0x9C, 0x3A, 0x51, 0x0D, 0xE2, 0x6B, 0x84, 0xF1);
        }
    }
}
