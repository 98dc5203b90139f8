/*
 * Saves and loads a PanlabSmartEventFiles object as XML. The root element carries a Version
 * attribute and holds the header element, then the data-file GUID, then one FileInfo element per
 * headstage with its video name and event file infos. Read fills an object the caller supplies and
 * refuses a file whose GUID differs from the raw data file's. Write rebuilds the whole file from
 * the object. Both turn any exception into a fail ResultTuple that carries the exception message
 * instead of rethrowing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using CaldaNor;

namespace ExplorerPlugins.Common.Panlab
{

	public static class PanlabSmartFileHandling
	{
		private const int FileVersion = 1;
		public const string PanlabSmartEventFileExtension = "msrp";

		/// <summary>
		/// Fills the target in place: the header is assigned before the GUID check and entries are
		/// added one at a time, so a fail result can leave it partly filled. Because entries go in
		/// with Add, a serial number already in the dictionary, or repeated in the file, throws and
		/// ends as a fail result.
		/// </summary>
		public static ResultTuple Read(string syncFile, Guid dataFileGuid, PanlabSmartEventFiles smartEventFiles)
		{
			ResultTuple resultTuple;
			try
			{
				var d = XElement.Load(syncFile);
				// The parsed value is discarded; this only checks that the Version attribute
				// exists and is an integer, since a missing or non-numeric value throws.
				int.Parse(d.Attribute("Version").Value);
				var hi = PanlabSmartEventsFileHeader.Read(d.Element(PanlabSmartEventsFileHeader.headerName));
				smartEventFiles.Header = hi;
				var xelement = d.Element("SmartEventFileInfos");

				var guidElement = xelement.Element("DataFileGUID");
				var guidInFile = Guid.Parse(guidElement.Value);
				// A mismatch returns before any headstage is added, with both GUIDs in the
				// message.
				if (guidInFile !=dataFileGuid)
				{
					return ResultTuple.CreateFailTuple(string.Format("GUIDs are not equal: Raw data  file: {0:D}, Panlab file: {1:D}",dataFileGuid,guidInFile));
				}
				smartEventFiles.DataFileGuid = Guid.Parse(guidElement.Value);
				foreach (var headStageEvent in xelement.Element("FileInfos").Elements("FileInfo"))
				{
					var panlabSmartEventFile = new PanlabSmartEventFile();
					var serialNumber = headStageEvent.Element("HeadstageSerialNumber").Value;
					smartEventFiles.SmartEventFiles.Add(serialNumber, panlabSmartEventFile);
					var videoFileInfo = headStageEvent.Element("VideoFile");
					panlabSmartEventFile.VideoFilename = videoFileInfo.Value;
					// Replaces the list the constructor created. Each info's IsValid stays false
					// because the file carries no validity element.
					panlabSmartEventFile.FileInfos = new System.Collections.Generic.List<PanlabSmartEventFileInfo>();
					foreach (var headStageEventFileInfo in headStageEvent.Element("EventFileInfos").Elements("EventFileInfo"))
					{
						var filename = headStageEventFileInfo.Element("EventFile").Value;
						var filePath = headStageEventFileInfo.Element("EventFilePath").Value;
						var selectString = headStageEventFileInfo.Element("IsSelected").Value;
						var eventType = headStageEventFileInfo.Element("EventType").Value;
						// TrialID must parse as an integer; a stored -1 reads back as AllTrials.
						var trialID = int.Parse(headStageEventFileInfo.Element("TrialID").Value);
						var trialName = headStageEventFileInfo.Element("TrialName").Value;
						var psef = new PanlabSmartEventFileInfo
						{
							Filename = filename,
							FilePath = filePath,
							IsSelected = bool.Parse(selectString),
							EventType = eventType,
							TrialID = trialID,
							TrialName = trialName
						};
						panlabSmartEventFile.FileInfos.Add(psef);
					}
				}
				// Reached only after every headstage and event info has parsed.
				resultTuple = ResultTuple.CreateOkTuple();
			}
			catch (Exception ex)
			{
				resultTuple = ResultTuple.CreateFailTuple(ex.Message);
			}
			return resultTuple;
		
		}


		/// <summary>
		/// Builds the whole XML tree in memory before videoSyncFile is opened, so an error while
		/// building leaves an existing file untouched. The file is then overwritten, not merged.
		/// </summary>
		public static ResultTuple Write(string videoSyncFile, PanlabSmartEventFiles smartEventFiles)
		{
			try
			{
				var xdocument = new XElement("PanlabSmartEvents");
				// The root Version attribute and the header's FileVersion are both written as 1.
				xdocument.SetAttributeValue("Version", 1);
				var header = PanlabSmartEventsFileHeader.Create(1);
				xdocument.Add(header);
				var smartEventFileInfos = new XElement("SmartEventFileInfos");
				
				var dataFileGuid = new XElement("DataFileGUID", smartEventFiles.DataFileGuid);
				smartEventFileInfos.Add(dataFileGuid);

				var fileInfos = new XElement("FileInfos"); 
				// Count is the number of headstages. Read ignores these Count attributes and walks
				// the child elements instead.
				fileInfos.SetAttributeValue("Count", smartEventFiles.SmartEventFiles.Count);

				foreach (var smartFileKeyValuePair in smartEventFiles.SmartEventFiles)
				{
					var headstage = new XElement("FileInfo");

					var serialNumberElement = new XElement("HeadstageSerialNumber", smartFileKeyValuePair.Key);
					headstage.Add(serialNumberElement);

					var panlabVideoPath = new XElement("VideoFile",smartEventFiles.SmartEventFiles[smartFileKeyValuePair.Key].VideoFilename );
					headstage.Add(panlabVideoPath);

					// Only infos flagged IsValid are written, so other entries are gone after a
					// save and reload; the Count attribute matches this filtered list.
					var validSelectedEvents = smartEventFiles.SmartEventFiles[smartFileKeyValuePair.Key].FileInfos.Where(a => a.IsValid).ToList();
					var eventInfos = new XElement("EventFileInfos");
					eventInfos.SetAttributeValue("Count",validSelectedEvents.Count);
					foreach (var smartEventFileInfo in validSelectedEvents)
					{
						var eventInfo = new XElement("EventFileInfo");
						var eventFileElement = new XElement("EventFile",smartEventFileInfo.Filename);
						var eventFilePathElement = new XElement("EventFilePath",smartEventFileInfo.FilePath);
						// The invariant culture gives the fixed text True or False for bool.Parse
						// on reading.
						var selectElement = new XElement("IsSelected", smartEventFileInfo.IsSelected.ToString(CultureInfo.InvariantCulture));

						var eventTypeElement = new XElement("EventType",smartEventFileInfo.EventType);
						var trialNameElement = new XElement("TrialName",smartEventFileInfo.TrialName);
						var trialIDElement = new XElement("TrialID",smartEventFileInfo.TrialID);
						eventInfo.Add(eventFileElement);
						eventInfo.Add(eventFilePathElement);
						eventInfo.Add(selectElement);
						eventInfo.Add(eventTypeElement);
						// The children are added in a different order from the one Read looks them
						// up in, which does no harm because Read finds each child by name.
						eventInfo.Add(trialIDElement);
						eventInfo.Add(trialNameElement);
						eventInfos.Add(eventInfo);
					}
					headstage.Add(eventInfos);
					fileInfos.Add(headstage);
				}

				smartEventFileInfos.Add(fileInfos);
				xdocument.Add(smartEventFileInfos);
				var settings = new XmlWriterSettings
				{
					Indent = true,
					IndentChars = new string(' ', 4)
				};
				// Wrapping the root in XDocument emits the XML declaration with UTF-8 and
				// standalone yes; the settings indent with four spaces.
				var doc = new XDocument(new XDeclaration("1.0","UTF-8","yes"),xdocument);
				using(var writer=XmlWriter.Create(videoSyncFile, settings)){
					
					doc.WriteTo(writer);
					writer.Flush();
				}
			}
			catch (Exception e)
			{
				return ResultTuple.CreateFailTuple(e.Message);
			}

			return ResultTuple.CreateOkTuple();
		}
	}
}
