namespace CyvoMex {
    internal sealed class StringHasher {
        /// <summary>
        /// FNV-1a is an extremely simple hash algorithm, it is intended to be used as a
        /// hashtable hash.
        /// </summary>
        internal static uint ComputeFnv1aHash(string text) {
            uint hash = 0;
            // Null returns 0, unlike the empty string, which returns the offset basis.
            if (text == null) {
                return hash;
            }
            unchecked {
                // As uint this is 2166136261, the 32-bit FNV offset basis.
                hash = (uint)-2128831035;
                for (int index = 0; index < text.Length; index++) {
                    // Each whole UTF-16 char is mixed in, not its bytes.
                    hash = ((text[index] ^ hash) * 16777619);
                }
            }
            return hash;
        }
    }
}
