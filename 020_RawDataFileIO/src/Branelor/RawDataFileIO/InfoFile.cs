namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// File magic and file version of a BranelorRawFile.
    /// </summary>
    public class InfoFile
    {
        /// <summary>
        /// Reader.GetFileInfo builds ("", -1) when the file does not exist.
        /// </summary>
        public InfoFile(string magic, int version)
        {
            Magic   = magic;
            Version = version;
        }

        public string Magic { get; private set; }
        public int Version { get; private set; }
    }
}
