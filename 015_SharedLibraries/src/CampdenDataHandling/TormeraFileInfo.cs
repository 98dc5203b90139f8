namespace CampdenDataHandling
{
    /// <summary>
    /// An ABET file offered for selection, with the information read from it.
    /// </summary>
    public class TormeraFileInfo
    {
        /// <summary>
        /// Path of the ABET file.
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// ABET database of the session.
        /// </summary>
        public string Database { get; set; }

        /// <summary>
        /// Date and time of the session as written in the file.
        /// </summary>
        public string DateTimeString { get; set; }

        /// <summary>
        /// ABET environment (chamber) of the session.
        /// </summary>
        public string Environment { get; set; }
    }
}
