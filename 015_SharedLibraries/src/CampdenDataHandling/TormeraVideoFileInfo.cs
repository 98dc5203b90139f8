namespace CampdenDataHandling
{
    /// <summary>
    /// A video file offered for selection.
    /// </summary>
    public class TormeraVideoFileInfo
    {
        /// <summary>
        /// Path of the video file.
        /// </summary>
        public string Filename { get; set; }
    }
}
