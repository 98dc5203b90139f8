/*
 * Returns the markup between an element's start and end tags, leaving out the element's own tags.
 */
using System.Xml.Linq;

namespace NorneMex.Utilities
{
    public static class XElementExtension
    {
        public static string InnerXML(this XElement el)
        {
            var tmpReader = el.CreateReader();
            tmpReader.MoveToContent();
            return tmpReader.ReadInnerXml();
        }
    }
}
