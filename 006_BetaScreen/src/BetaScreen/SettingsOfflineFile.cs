namespace BetaScreen
{
    /// <summary>
    /// Names shared by the files the Beta-Screen writes (experiment log).
    /// </summary>
    public static class SettingsOfflineFile
    {
        /// <summary>
        /// The attribute holding the file format version.
        /// </summary>
        public const string C_Version = "Version";
    }
}
