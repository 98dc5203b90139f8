/*
 * Saves and loads video annotations as indented UTF-8 XML: a root element holding a header and an
 * Annotations collection of VideoAnnotation elements. Write builds the header with
 * AnnotationFileHeader.MakeHeader and each entry with VideoAnnotation.ToXml. Read rebuilds entries
 * with VideoAnnotation.CreateFromXml and skips any it cannot convert. The header Guid links a file
 * to its owner, and IsCorrespondingAnnotationFile finds a file by comparing it through
 * GetFileGuid. Read and Write report exceptions in a ResultTuple, the async variants run the same
 * code on the thread pool, and GetAllEvents flattens entries into start, length and text tuples.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using System.Reflection;
using CaldaNor;
using System.Xml.Linq;

namespace TorlaNia
{
    public static class AnnotationFileHandling
    {
        /// <summary>
        /// Written into every header; Read does not check it.
        /// </summary>
        private const int fileVersion = 1;
        /// <summary>
        /// IsValidAnnotationFile compares this with ==, which is case-sensitive, so a path ending
        /// in ".MSRA" is rejected.
        /// </summary>
        public const string AnnotationFileExtension = ".msra";

        /// <summary>
        /// Any exception becomes a fail tuple carrying its message, including a null list or a null
        /// Annotation text inside ToXml; the ok tuple is returned only after the writer has been
        /// disposed.
        /// </summary>
        public static ResultTuple Write(string fileName, Guid fileGuid, List<VideoAnnotation> annotations)
        {
            try
            {
                XElement root = new XElement("BranelorVideoAnnotations");
                XDocument xml = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"), root);

                XElement rootElement = (XElement)xml.Root;
                XElement header = AnnotationFileHeader.MakeHeader(fileGuid, AnnotationFileHandling.fileVersion);
                rootElement.Add(header);

                XElement collectionElement = new XElement("Annotations");
                // Only informational: Read ignores it and counts the VideoAnnotation elements it
                // actually finds.
                collectionElement.SetAttributeValue("Count", annotations.Count);
                foreach (VideoAnnotation annotation in annotations)
                {
                    collectionElement.Add(annotation.ToXml());
                }
                rootElement.Add(collectionElement);

                XmlWriterSettings sett = new XmlWriterSettings();
                sett.Indent = true;
                sett.IndentChars = new string(' ', 4);
                // The path is opened for creation, so an existing file is replaced.
                using (XmlWriter writer = System.Xml.XmlWriter.Create(fileName, sett))
                {
                    xml.WriteTo(writer);
                    writer.Flush();
                }
            }
            catch (Exception e)
            {
                return ResultTuple.CreateFailTuple(e.Message);
            }
            return ResultTuple.CreateOkTuple();
        }
        public static async Task<ResultTuple> WriteAsync(string fileName, Guid fileGuid, List<VideoAnnotation> annotations)
        {
            // Offloads the blocking file I/O; the result is exactly what Write returns.
            ResultTuple retVal = await Task.Run(() => { return Write(fileName, fileGuid, annotations); });
            return retVal;
        }
        /// <summary>
        /// Checks paths in list order and stops at the first one that passes IsValidAnnotationFile,
        /// parses, and carries a matching header Guid. Only XmlException is skipped; other load
        /// errors propagate to the caller. Because GetFileGuid yields Guid.Empty for a missing or
        /// unparsable Guid, passing Guid.Empty matches such files.
        /// </summary>
        public static bool IsCorrespondingAnnotationFile(List<string> annotationFiles, Guid fileGuid, out string annotationFile)
        {
            annotationFile = string.Empty;
            foreach (string file in annotationFiles)
            {
                if (IsValidAnnotationFile(file))
                {
                    XElement root;
                    try
                    {
                        root = XElement.Load(file);
                    }
                    catch (XmlException)
                    {
                        continue;
                    }
                    if (fileGuid == AnnotationFileHeader.GetFileGuid(root))
                    {
                        annotationFile = file;
                        return true;
                    }
                }
            }
            return false;
        }
        public static bool IsValidAnnotationFile(string annotationFile)
        {
            return !string.IsNullOrEmpty(annotationFile) && File.Exists(annotationFile) && Path.GetExtension(annotationFile) == AnnotationFileExtension;
        }
        /// <summary>
        /// The out list is never null. A missing Annotations element gives an empty list with an ok
        /// result. An exception, such as a non-numeric From, returns a fail tuple while the list
        /// keeps the entries parsed before it.
        /// </summary>
        public static ResultTuple Read(string fileName, out List<VideoAnnotation> annotations)
        {
            annotations = new List<VideoAnnotation>();
            try
            {
                XElement root = XElement.Load(fileName);
                XElement annotationCollection = root.Element("Annotations");
                var annotationsOfRoot = annotationCollection?.Elements("VideoAnnotation");
                if (annotationsOfRoot != null)
                {
                    foreach (XElement element in annotationsOfRoot)
                    {
                        VideoAnnotation annotation = VideoAnnotation.CreateFromXml(element);
                        if (annotation != null)
                        {
                            annotations.Add(annotation);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                return ResultTuple.CreateFailTuple(e.Message);
            }
            return ResultTuple.CreateOkTuple();
        }
        public static async Task<Tuple<ResultTuple, List<VideoAnnotation>>> ReadAsync(string fileName)
        {
            List<VideoAnnotation> annotations = new List<VideoAnnotation>();
            // Async methods cannot have out parameters, so the list is captured here and returned
            // together with the result in a Tuple.
            ResultTuple retVal = await Task.Run(() => { return Read(fileName, out annotations); });
            return new Tuple<ResultTuple, List<VideoAnnotation>>(retVal, annotations);
        }

        /// <summary>
        /// The ResultTuple is discarded, so a failed read yields an empty or partial list. Item2 is
        /// a length rather than an end: From 1000 and To 4500 give 3500.
        /// </summary>
        public static List<Tuple<long, long, string>> GetAllEvents(string fileName)
        {
            List<Tuple<long, long, string>> events = new List<Tuple<long, long, string>>();
            Read(fileName, out List<VideoAnnotation> annotations);
            foreach (VideoAnnotation annotation in annotations)
            {
                events.Add(new Tuple<long, long, string>(annotation.From, (annotation.To - annotation.From), annotation.Annotation));
            }
            return events;
        }
        /// <summary>
        /// Same mapping as GetAllEvents, with the read awaited through ReadAsync and its result
        /// likewise ignored.
        /// </summary>
        public static async Task<List<Tuple<long, long, string>>> GetAllEventsAsync(string fileName)
        {
            List<Tuple<long, long, string>> events = new List<Tuple<long, long, string>>();
            var retVal = await ReadAsync(fileName);
            foreach (VideoAnnotation annotation in retVal.Item2)
            {
                events.Add(new Tuple<long, long, string>(annotation.From, (annotation.To - annotation.From), annotation.Annotation));
            }
            return events;
        }
    }
    internal static class AnnotationFileHeader
    {
        static string headerName = "VideoAnnotationHeader";
        internal static XElement MakeHeader(Guid fileGuid, int fileVersion)
        {
            XElement element = new XElement(headerName);

            // GetEntryAssembly can return null, in which case ?. leaves this and ProgramVersion as
            // empty elements.
            element.Add(new XElement("ProgramName", Assembly.GetEntryAssembly()?.GetName().Name));
            element.Add(new XElement("ProgramVersion", Assembly.GetEntryAssembly()?.GetName().Version));
            element.Add(new XElement("FileVersion", fileVersion));
            element.Add(new XElement("Guid", fileGuid));
            // The "O" format gives a round-trip timestamp that includes the local offset.
            element.Add(new XElement("FileDate", DateTime.Now.ToString("O")));
            element.Add(new XElement("CultureName", CultureInfo.CurrentCulture.Name));
            return element;
        }
        /// <summary>
        /// Returns Guid.Empty when the root is null, the header or its Guid child is missing, or
        /// the text does not parse.
        /// </summary>
        internal static Guid GetFileGuid(XElement root)
        {
            if (root?.Element(headerName)?.Element("Guid") != null)
            {
                if(Guid.TryParse(root.Element(headerName)?.Element("Guid")?.Value, out Guid guid ))
                {
                    return guid;
                }

            }
            return Guid.Empty;
        }
    }
    public class VideoAnnotation
    {
        public long             From                            { get; set; }
        public long             To                              { get; set; }
        public string           Annotation                      { get; set; }
        public VideoAnnotation()
        {
        }
        public VideoAnnotation(long from, long to, string annotation)
        {
            this.From               = from;
            this.To                 = to;
            this.Annotation         = annotation;
        }
        /// <summary>
        /// Returns null unless both attributes exist and the first child node is CDATA, so
        /// plain-text content is dropped. A non-numeric or out-of-range attribute makes Int64.Parse
        /// throw instead of returning null.
        /// </summary>
        public static VideoAnnotation CreateFromXml(XElement element)
        {
            if(element.Attribute("From") != null && element.Attribute("To") != null && element.FirstNode != null )
            {
                VideoAnnotation ret = new VideoAnnotation();
                ret.From = Int64.Parse(element.Attribute("From").Value);
                ret.To = Int64.Parse(element.Attribute("To").Value);
                if(element.FirstNode is XCData cdata)
                {
                    ret.Annotation = cdata.Value;
                    return ret;
                }
            }
            return null;
        }
        public XElement ToXml()
        {
            XElement element = new XElement(nameof(VideoAnnotation));
            element.SetAttributeValue(nameof(From), From);
            element.SetAttributeValue(nameof(To), To);
            // CDATA cannot contain "]]>", so a space is inserted; the text read back keeps that
            // space.
            element.Add(new XCData(Annotation.Replace("]]>", "]] >")));
            return element;
        }
    }
}
