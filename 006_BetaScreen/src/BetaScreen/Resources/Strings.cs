namespace BetaScreen.Resources
{
    /// <summary>
    /// Messages of the temperature control settings.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// As a const, this text is compiled into every assembly that references it.
        /// </summary>
        public const string ErrorInitConfigFromXml = "The temperature control settings could not be read from the XML file.";
    }
}
