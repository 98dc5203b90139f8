using YAXLib;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// Base of all settings that can be stored as XML.
    /// </summary>
    public abstract class Settings
    {
        /// <summary>
        /// Version of the settings
        /// </summary>
        [YAXAttributeForClass()]
        public int Version { get; protected set; }

        /// <summary>
        /// Only derived settings are constructed. Each supplies its own XML form through
        /// GetXmlString.
        /// </summary>
        protected Settings()
        {
        }

        /// <summary>
        /// Returns the settings as XML string.
        /// </summary>
        /// <returns>XML representation of the settings</returns>
        public abstract string GetXmlString();
    }
}
