using System;
using System.Collections.Generic;
using System.Linq;
using CaldaNor;
using System.Xml.Linq;
using System.Xml;
using System.Reflection;
using System.Globalization;

namespace Branelor.VideoControl.Sync
{
    /// <summary>
    /// Static class that can read and write video sync files.
    /// A Video sync file contains all information necessary to synchronize video files recorded with different cameras.
    /// The most important information are the filenames of the video files. These filenames must match the names used 
    /// by the camera software. For example: if the recording has the guid AE8414A9-B657-494F-89C5-11FE3818FCB6 then the
    /// files would look like:
    /// "E:\Projekte\VideoControl\Data\Camera0\AE8414A9-B657-494F-89C5-11FE3818FCB6.avi"
    /// </summary>
    public static class VideoSyncFileHandling
    {


        /// <summary>
        /// Written twice per file: as the root "Version" attribute and as the header's FileVersion.
        /// </summary>
        const int fileVersion = 1;

        public const string VideoSyncFileExtension = ".msrv";

        /// <summary>
        /// Writes the data within the video sync file into a file.
        /// </summary>
        public static ResultTuple Write(VideoSyncFile syncFile, Guid recordingGuid)
        {
            try
            {

                // Write and Read must agree on these element names.
                XElement root = new XElement("BranelorVideoSyncFiles");

                XDocument xmlDoc = new XDocument(
                     new XDeclaration("1.0", "UTF-8", "yes"),
                     root
                     );
                XElement mainElement = xmlDoc.Root;
                mainElement.SetAttributeValue("Version", fileVersion);

                // write a header
                XElement header = VideoSyncFileHeader.MakeHeader(recordingGuid, fileVersion);
                mainElement.Add(header);

                // write all video file names
                XElement fileNamesElement = new XElement("VideoFileNames");
                // Count is informational only. Read ignores it and collects every VideoFile
                // element.
                fileNamesElement.SetAttributeValue("Count", syncFile.VideoFileNames.Count);
                foreach (var fileName in syncFile.VideoFileNames)
                {
                    XElement fileNameElement = new XElement("VideoFile", fileName);
                    fileNamesElement.Add(fileNameElement);
                }
                mainElement.Add(fileNamesElement);

                // write Frame rate.
                mainElement.Add(new XElement("Framerate", syncFile.FrameRate));

                // Create Writer with the necessary settings.
                var settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.IndentChars = new string(' ', 4);
                // Creates the file or overwrites an existing one at FileName.
                using (var writer = XmlWriter.Create(syncFile.FileName, settings))
                {
                    xmlDoc.WriteTo(writer);
                    writer.Flush();
                }
            }
            catch (Exception e)
            {
                // Every failure, including I/O errors and a null list, returns only the message
                // text.
                return ResultTuple.CreateFailTuple(e.Message);
            }
            return ResultTuple.CreateOkTuple();
        }



        /// <summary>
        /// Reads the data from a file.
        /// </summary>
        public static ResultTuple Read(string fileName, out VideoSyncFile syncFile)
        {
            // Created before the try so the out parameter is always assigned. On failure it may be
            // partly filled but still carries FileName, so check the result first.
            syncFile = new VideoSyncFile();
            syncFile.FileName = fileName;    
            try
            {
                XElement xmlElement = XElement.Load(fileName);

                // read header from file
                int fileVersion = int.Parse(xmlElement.Attribute("Version").Value);
                // A missing header element makes GetHeader throw, which the catch below turns into
                // a failed result.
                VideoSyncFileHeader header = VideoSyncFileHeader.GetHeader(xmlElement.Element(VideoSyncFileHeader.HeaderName));
                syncFile.Header = header;


                // read all file names
                var fileNamesElement = xmlElement.Element("VideoFileNames");
                foreach (var fileNameElement in fileNamesElement.Elements("VideoFile"))
                {
                    syncFile.VideoFileNames.Add(fileNameElement.Value);
                }

                // read framerate
                int frameRate = int.Parse(xmlElement.Element("Framerate").Value);
                syncFile.FrameRate = frameRate;

            }
            catch (Exception e)
            {
                return ResultTuple.CreateFailTuple(e.Message);
            }

            return ResultTuple.CreateOkTuple();
        }    
    }


    /// <summary>
    /// Data structure that is saved within the video sync files as XML. 
    /// </summary>

    public class VideoSyncFile
    {
        /// <summary>
        /// Header.
        /// </summary>
        public VideoSyncFileHeader Header { set; get; } 

        /// <summary>
        /// File name.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Framrate.
        /// </summary>
        public int FrameRate { get; set; }

        /// <summary>
        /// All file names.
        /// </summary>

        public List<string> VideoFileNames { get; set; }

        public VideoSyncFile()
        {
            // Starting with an empty list lets Read add names without a null check and lets Write
            // record Count 0.
            VideoFileNames = new List<string>();

        }
    }

    /// <summary>
    /// Header for the video sync files.
    /// </summary>
    public class VideoSyncFileHeader
    {


        /// <summary>
        /// Program name from which the data was written.
        /// </summary>
        public string ProgramName { set; get; }

        /// <summary>
        /// Program version in a form major.minor.build.revision
        /// </summary>

        public Version ProgramVersion { set; get; }
        /// <summary>
        /// Version of the used file format.
        /// </summary>
        public int FileVersion { get; set; }

        /// <summary>
        /// GUID of the recording.
        /// </summary>
        public Guid FileGuid { set; get; }

        /// <summary>
        /// Time of files creation.
        /// </summary>
        public DateTime FileDate { get; set; }



        /// <summary>
        /// Specific of the region and culture (for example the decimal separator).
        /// </summary>
        public CultureInfo CultureName { set; get; }

        public VideoSyncFileHeader()
        {
            // get program name and version
            ProgramName = Assembly.GetEntryAssembly()?.GetName().Name;
            // GetEntryAssembly can return null, for example under an unmanaged host. Then
            // ProgramName is null and the version falls back to 1.0.0.0.
            ProgramVersion = Assembly.GetEntryAssembly()?.GetName().Version ?? Version.Parse("1.0.0.0");
            CultureName = CultureInfo.CurrentCulture;
        }

        /// <summary>
        /// Name of the header within the XML file.
        /// </summary>
        public static string HeaderName = "VideoSyncHeader";



        /// <summary>
        /// Creates the header with all necessary information.
        /// </summary>
        internal static XElement MakeHeader(Guid fileGuid, int fileVersion)
        {
            VideoSyncFileHeader header = new VideoSyncFileHeader();
            header.FileGuid = fileGuid;
            header.FileVersion = fileVersion;
            header.FileDate = DateTime.Now;

            
            XElement element = new XElement(HeaderName);
            element.Add(new XElement("ProgramName", header.ProgramName));
            // A null ProgramName is written as an empty element and read back as an empty string.
            element.Add(new XElement("ProgramVersion", header.ProgramVersion));
                    
            element.Add(new XElement("FileVersion", header.FileVersion));
            element.Add(new XElement("FileGuid", header.FileGuid));
            // The round-trip "O" format keeps full precision and the local offset, so
            // DateTime.Parse can restore the value.
            element.Add(new XElement("FileDate", header.FileDate.ToString("O")));
            // Only the culture name, such as "de-DE", is stored. GetHeader rebuilds the
            // CultureInfo from it.
            element.Add(new XElement("CultureName", header.CultureName.Name));
        
                    
            return element;
        }


        /// <summary>
        /// Gets the header data from an element read from file.
        /// </summary>
        internal static VideoSyncFileHeader GetHeader(XElement headerElement)
        {
            // The XName comparison also checks the namespace, so a namespaced header element is
            // rejected here.
            if (headerElement.Name != HeaderName)
                throw new ArgumentException("Can not read header from file!");
            // The constructor runs first with the current program's values, then the initializer
            // overwrites every property with the file's values.
            var header = new VideoSyncFileHeader
            {
                ProgramName = headerElement.Element("ProgramName").Value,
                ProgramVersion = Version.Parse(headerElement.Element("ProgramVersion").Value),              
                FileVersion = int.Parse(headerElement.Element("FileVersion").Value),
                FileGuid = Guid.Parse(headerElement.Element("FileGuid").Value),
                FileDate = DateTime.Parse(headerElement.Element("FileDate").Value),
                CultureName = CultureInfo.GetCultureInfo(headerElement.Element("CultureName").Value),
            };
            return header;
        }
    }



}
