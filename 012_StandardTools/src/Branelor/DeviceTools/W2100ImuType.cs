/*
 * Maps a headstage slot index to three hardware channel IDs for gyroscope or acceleration data.
 * Each call builds a new list, so a caller can change it without affecting later calls.
 */
using System.Collections.Generic;

namespace Branelor.DeviceTools
{
    public class W2100ImuType
    {
        /// <summary>
        /// Slot n gives the triple starting at 145 + 3n, for example slot 1 gives 148, 149, 150.
        /// </summary>
        public static List<int> GetGyroHwIDsForHeadstageSlot(int slotIndex)
        {
            switch (slotIndex)
            {
                case 0:
                    return new List<int>() { 145, 146, 147 };
                case 1:
                    return new List<int>() { 148, 149, 150 };
                case 2:
                    return new List<int>() { 151, 152, 153 };
                case 3:
                    return new List<int>() { 154, 155, 156 };
                // Any slot outside 0 to 3, negative ones included, gives an empty list instead of
                // an exception.
                default:
                    return new List<int>(0);
            }
        }
        /// <summary>
        /// The triples start at 157 + 3n, for example slot 2 gives 163, 164, 165.
        /// </summary>
        public static List<int> GetAccelerationHwIDsForHeadstageSlot(int slotIndex)
        {
            switch (slotIndex)
            {
                case 0:
                    return new List<int>() { 157, 158, 159 };
                case 1:
                    return new List<int>() { 160, 161, 162 };
                case 2:
                    return new List<int>() { 163, 164, 165 };
                case 3:
                    return new List<int>() { 166, 167, 168 };
                default:
                    return new List<int>(0);
            }
        }
    }
}
