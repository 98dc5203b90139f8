/*
 * Holds the in-memory model behind PanlabSmartFileHandling. PanlabSmartEventFiles maps headstage
 * serial numbers to PanlabSmartEventFile entries. Each entry names a video file and lists
 * PanlabSmartEventFileInfo records for event files, and a header describes the producing program
 * and file format. Video names are stored bare and joined with VideoFilePath only when a full path
 * is asked for. Validity checks read either the IsValid flags on event infos or whether the video
 * exists on disk. Each Copy rebuilds the nested dictionary and lists, so the copy can be edited
 * without changing the source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ExplorerPlugins.Common.Panlab
{
 
    public class PanlabSmartEventFiles     {
    	/// <summary>
    	/// Keyed by headstage serial number, the same key Read and Write use; keys are unique, so
    	/// there is one entry per headstage.
    	/// </summary>
    	public Dictionary<string,PanlabSmartEventFile> SmartEventFiles { get; set; }
        public Guid DataFileGuid { get; set; }
        public DateTime DataFileDateTime { get; set; }

        public string VideoFilePath { get; set; }

        public string EventDataFilePath { get; set; }

        public PanlabSmartEventsFileHeader Header { get; set; }


        /// <summary>
        /// Returns null for an unknown headstage. Path.Combine returns VideoFilename alone when it
        /// is absolute, and throws when VideoFilePath is null.
        /// </summary>
        public string GetVideoFilenameWithPath(string headstage)
        {
            if (SmartEventFiles.ContainsKey(headstage))
            {
                return Path.Combine(VideoFilePath, SmartEventFiles[headstage].VideoFilename);
            }
            return null;
        }

        public bool HasValidEventFiles(string headstage)
        {
            // The ContainsKey test runs first, so an unknown headstage gives false instead of a
            // KeyNotFoundException.
            return SmartEventFiles.ContainsKey(headstage) && SmartEventFiles[headstage].HasValidEventFiles;
        }
        public PanlabSmartEventFiles()
        {
            // Both start non-null so that Copy, PanlabSmartFileHandling.Read and the dialog can
            // add entries and copy the header directly.
            SmartEventFiles =    new Dictionary<string, PanlabSmartEventFile>();
            Header = new PanlabSmartEventsFileHeader();

        }

        public PanlabSmartEventFiles Copy()
        {
            // Header.Copy gives the copy its own header object, and each entry goes through
            // PanlabSmartEventFile.Copy so the lists are separate from the source's.
            var copyObject = new PanlabSmartEventFiles {DataFileGuid = DataFileGuid, DataFileDateTime = DataFileDateTime, VideoFilePath = VideoFilePath, EventDataFilePath = EventDataFilePath , Header = Header.Copy()};
            foreach (var sef in SmartEventFiles)
            {
	            copyObject.SmartEventFiles.Add(sef.Key, sef.Value.Copy());    
            }
            return copyObject;
        }

        /// <summary>
        /// Collects, in dictionary order, the full paths of entries whose video name is set and
        /// whose combined path exists on disk. For example, with VideoFilePath D:\rec and names
        /// "a.mp4" and "", the result holds at most D:\rec\a.mp4.
        /// </summary>
        public List<string> GetValidVideoFilenames()
        { 
	        var validFiles = new List<string>();

			foreach (var fileKeyValuePair in SmartEventFiles)
	        {
		        if (!string.IsNullOrEmpty(fileKeyValuePair.Value.VideoFilename))
		        {
			        if (File.Exists(GetVideoFilenameWithPath(fileKeyValuePair.Key)))
			        {
						validFiles.Add(GetVideoFilenameWithPath(fileKeyValuePair.Key));
			        }
		        }
	        }
			return validFiles;
        }

        public bool HasValidVideoFiles()
        {
	        // Goes to the disk on every call through GetValidVideoFilenames, so the answer changes
	        // if files are moved or deleted.
	        return GetValidVideoFilenames().Count>0;
        }
    }
    
    public class PanlabSmartEventFile
    {
	    public List<PanlabSmartEventFileInfo> FileInfos { get; set; }
	    public string VideoFilename { get; set; }

	    public string HeadstageSerialNumber { get; set; }



	    public bool HasValidEventFiles
	    {
		    get
		    {
			    // A null or empty list counts as having no valid event files.
			    if (FileInfos == null || FileInfos.Count==0)
			    {
				    return false;
			    }
			    // True as soon as one info is flagged IsValid; these are the only infos that Write
			    // stores.
			    return FileInfos.Any(b => b.IsValid);
		    }
	    }

	    public PanlabSmartEventFile()
	    {
		    FileInfos = new List<PanlabSmartEventFileInfo>();
	    }

	    public PanlabSmartEventFile Copy()
	    {
		    // The FileInfos list is rebuilt from per-item copies rather than shared with the
		    // source.
		    var copyObject = new PanlabSmartEventFile {VideoFilename =VideoFilename , HeadstageSerialNumber= HeadstageSerialNumber};
		    foreach (var fileInfo in FileInfos)
		    {
			    copyObject.FileInfos.Add(fileInfo.Copy());    
		    }
		    return copyObject;
	    }
    }



    public class PanlabSmartEventFileInfo
    {
	    public string Filename { get; set; }

	    public string FilePath { get; set; }
		
	    public string EventType { get; set; }
		
	    public bool IsValid { get; set; }

	    public string TrialName { get; set; }

	    public int TrialID { get; set; }
	    /// <summary>
	    /// True exactly when TrialID holds the -1 sentinel.
	    /// </summary>
	    public bool AllTrials => TrialID == -1;
		
	    public bool IsSelected { get; set; }


	    public PanlabSmartEventFileInfo Copy()
	    {
		   return new PanlabSmartEventFileInfo { Filename = Filename,FilePath= FilePath, EventType = EventType,IsValid = IsValid,TrialName = TrialName,TrialID = TrialID,IsSelected =IsSelected };
	    }
    }


    /// <summary>
    /// Smart file format header descriptor.
    /// </summary>
    public class PanlabSmartEventsFileHeader
    {
	    /// <summary>
	    /// Element name used by Create, Read and PanlabSmartFileHandling.Read, so all of them agree
	    /// on where the header sits.
	    /// </summary>
	    public static string headerName = "Header";


	    public string ProgramName { get; set; }

	    public Version ProgramVersion { get; set; }

	    /// <summary>
	    /// The Smart file format version that this header is based on.
	    /// </summary>
	    public int FileVersion { get; set; }

	    public Guid FileGuid { get; set; }

	    /// <summary>
	    /// Date and time when file was saved.
	    /// </summary>
	    public DateTime FileDate { get; set; }

	    /// <summary>
	    /// Global culture name, used in producing the file.
	    /// </summary>
	    public System.Globalization.CultureInfo CultureName { get; set; }

		
	    public PanlabSmartEventsFileHeader()
	    {
		    // Without an entry assembly, ProgramName stays null and ProgramVersion falls back to
		    // 1.0.0.0.
		    ProgramName = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name;
		    ProgramVersion = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version ?? Version.Parse("1.0.0.0");
		    CultureName =System.Globalization.CultureInfo.CurrentCulture;
	    }

	    /// <summary>
	    /// Builds the element from a fresh instance, so the program name, version and culture come
	    /// from the running process, not from a loaded header. FileDate uses the round-trip "O"
	    /// format, which Read's DateTime.Parse accepts, and FileGuid is not written.
	    /// </summary>
	    internal static System.Xml.Linq.XElement Create(int fileVersionToWrite)
	    {
		    var headerInfo = new PanlabSmartEventsFileHeader {FileDate = DateTime.Now, FileVersion = fileVersionToWrite};
		    var headerElement = new System.Xml.Linq.XElement(headerName);
		    headerElement.Add(new System.Xml.Linq.XElement("ProgramName", headerInfo.ProgramName));
		    headerElement.Add(new System.Xml.Linq.XElement("ProgramVersion", headerInfo.ProgramVersion));
		    headerElement.Add(new System.Xml.Linq.XElement("FileVersion", headerInfo.FileVersion));
		    headerElement.Add(new System.Xml.Linq.XElement("FileDate", headerInfo.FileDate.ToString("O")));
		    headerElement.Add(new System.Xml.Linq.XElement("CultureName", headerInfo.CultureName.Name));
		    return headerElement;
	    }

	    /// <summary>
	    /// An element with another name raises ArgumentException. A missing child makes .Value
	    /// throw, and an unknown culture name makes GetCultureInfo throw, so callers have to catch.
	    /// FileGuid stays empty.
	    /// </summary>
	    internal static PanlabSmartEventsFileHeader Read(System.Xml.Linq.XElement headerElement)
	    {
		    if (headerElement.Name != headerName)
		    {
			    throw new ArgumentException("Can not read header from file!");
		    }
		    var header = new PanlabSmartEventsFileHeader
		    {
			    ProgramName = headerElement.Element("ProgramName").Value,
			    ProgramVersion = Version.Parse(headerElement.Element("ProgramVersion").Value),
			    FileVersion = int.Parse(headerElement.Element("FileVersion").Value),
			    FileDate = DateTime.Parse(headerElement.Element("FileDate").Value),
			    CultureName = System.Globalization.CultureInfo.GetCultureInfo(headerElement.Element("CultureName").Value)
		    };

		    return header;
	    }

	    public PanlabSmartEventsFileHeader Copy()
	    {
		    // The Version and CultureInfo references are shared with the source rather than
		    // cloned.
		    return new PanlabSmartEventsFileHeader { ProgramName = ProgramName, ProgramVersion = ProgramVersion, FileVersion = FileVersion,FileGuid = FileGuid,FileDate = FileDate,CultureName = CultureName };
	    }

    }

}
