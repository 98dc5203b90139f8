namespace Branelor.VideoControl.Sync
{
    /// <summary>
    /// Pipe names shared between programs
    /// </summary>
    public static class PipeNames
    {
        /// <summary>
        /// Server and client must use identical strings to find each other's pipes.
        /// </summary>
        public static string VideoControlIncoming = "BranelorVideoControlServerIn";

        public static string VideoControlOutgoing = "BranelorVideoControlServerOut";

    }



}
