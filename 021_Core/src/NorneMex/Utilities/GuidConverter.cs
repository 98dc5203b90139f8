/*
 * Converts a Guid to sixteen ints, one per byte of Guid.ToByteArray, and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorneMex.Utilities
{
    public static class GuidConverter
    {
        public static int[] GuidToIntArray(Guid guid)
        {
            var list = new List<int>();
            byte[] bytes = guid.ToByteArray();
            foreach (var item in bytes)
            {
                list.Add((int)item);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Each int is cast to byte, keeping its low 8 bits (256 becomes 0); any length other than
        /// 16 returns null.
        /// </summary>
        public static Guid? GuidFromIntArray(int[]array)
        {
            List<byte> list = new List<byte>();
            foreach (var item in array)
            {
                list.Add((byte)item);
            }

            if (list.Count == 16)
            {
                return new Guid(list.ToArray());
            }

            return null;

        }


    }
}
