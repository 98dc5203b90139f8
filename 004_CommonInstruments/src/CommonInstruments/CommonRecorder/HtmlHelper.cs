/*
 * Builds XHTML report pieces with LINQ to XML. List items are appended to a list element that the
 * caller supplies, and each item holds either parsed markup or a hyperlink. A finished document is
 * written to a file with an XHTML 1.0 Transitional doctype, indentation and no XML declaration.
 */
using System.Xml.Linq;

namespace CommonInstruments.CommonRecorder
{
    public static class HtmlHelper
    {
        public static void AddListElementValue(XElement instrumentlist, string value)
        {
            var li = new XElement("li");
            // The value must be one well-formed XML element. XElement.Parse throws otherwise, and
            // because that happens before the Add below, the list is left unchanged.
            li.Add(XElement.Parse(value));

            instrumentlist.Add(li);
        }

        public static XElement AddListElementLink(XElement instrumentList, string fileToLink, string linkName)
        {
            var li_el = new XElement("li", CreateAElement(fileToLink, linkName));
            instrumentList.Add(li_el);
            // The new li is returned so the caller can add more content after the link.
            return li_el;
        }

        public static void WriteHtmlDocument(XDocument doc, string filename)
        {
            var doc_html = new XDocument();
            doc_html.AddFirst(new XDocumentType("html", "-//W3C//DTD XHTML 1.0 Transitional//EN", "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd", null));
            doc_html.Add(doc.Root);
            var settings = new System.Xml.XmlWriterSettings { Indent = true, OmitXmlDeclaration = true, CloseOutput = true };

            // CloseOutput makes disposing the writer also close the file it opened for filename.
            using (var xmlWriter = System.Xml.XmlWriter.Create(filename, settings))
            {
                doc_html.WriteTo(xmlWriter);
                xmlWriter.Flush();
            }
        }

        private static XElement CreateAElement(string link, string value)
        {
            var a = new XElement("a");
            // Unlike AddListElementValue, the text goes through SetValue and is escaped, so
            // linkName appears as literal text and is not parsed as markup.
            a.SetAttributeValue("href", link);
            a.SetValue(value);
            return a;
        }
    }
}
