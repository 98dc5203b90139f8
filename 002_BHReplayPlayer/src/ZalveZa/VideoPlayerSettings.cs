namespace ZalveZa
{
    using CaldaNor;

    using NorneMex.Core.Instruments.Accessories;
    using NorneMex.Utilities;

    /// <summary>
    /// Declares no fields of its own. It only types the XML round trip to this class.
    /// </summary>
    public class VideoPlayerSettings : InstrumentSettings
    {
        /// <summary>
        ///     Gets XML-ized string for saving XML data format
        /// </summary>
        /// <returns>XML data format in string</returns>
        public override string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }

        /// <summary>
        ///     Load from XmlString.
        /// </summary>
        /// <param name="xmlString"></param>
        /// <param name="settings"></param>
        /// <returns> True or false</returns>
        public static ResultTuple FromXmlString(string xmlString, out VideoPlayerSettings settings)
        {
            // The parsed object comes back through the out parameter, and the ResultTuple reports
            // whether parsing succeeded.
            return YaxSerialization.FromXmlString(xmlString, out settings);
        }
    }
}
