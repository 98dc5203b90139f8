/*
 * Turns one recording's stream headers and data into a raw data file and, at close, an XML
 * settings file, plus an html page. Calls must run Open, then any number of Write calls, then
 * Close and WriteSettingsHtml; Open resets the per-recording fields. Each write shifts time stamps
 * by an offset fixed on the first stamp seen. It also raises lastTimeStamp, the highest shifted
 * end time, which Close passes to the raw writer and stores in the settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Branelor.DataInterface;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using NorneMex.Core.Streams;

namespace CommonInstruments.CommonRecorder
{
    /// <summary>
    /// Writes the streams a recorder receives into a recording: the raw data file with 020's Writer
    /// (<c>base.msrd</c>) and the settings file (<c>base.msrs</c>: recorder header, stream settings, experiment).
    /// </summary>
    public class RecordingFileWriter
    {
        /// <summary>
        /// Written as the Magic of every raw data file this class opens.
        /// </summary>
        public const string FileMagic = "SOLNENOR_SUITE";

        private readonly Writer writer = new Writer { Magic = FileMagic };
        private readonly List<StreamSettings> streams = new List<StreamSettings>();
        /// <summary>
        /// A negative value means the offset is not fixed yet; Shift fixes it on the first time
        /// stamp after Open.
        /// </summary>
        private long timeStampOffset = -1;
        /// <summary>
        /// The highest shifted end time written so far; it starts at 0 and is only raised with
        /// Math.Max, so it never goes below 0.
        /// </summary>
        private long lastTimeStamp;

        public string PathWithBaseFileName { get; private set; }

        public string DataFileName { get; private set; }

        public string SettingsFileName { get; private set; }

        public Guid FileGuid { get; private set; }

        /// <summary> Subtract the first time stamp received, so that the recording starts at 0. </summary>
        public bool SubtractFirstTimeStamp { get; set; }

        /// <summary>
        /// Opens the raw data file and writes the headers of the given streams.
        /// </summary>
        public void Open(string pathWithBaseFileName, IEnumerable<StreamSettings> recordedStreams, Guid fileGuid, string programName, string programVersion, string comment)
        {
            PathWithBaseFileName = pathWithBaseFileName;
            // Both names append an extension to the same base path, so the files sit side by side.
            DataFileName = pathWithBaseFileName + "." + StreamSettingsPersistent.SampledDataFileExtension;
            SettingsFileName = pathWithBaseFileName + "." + SettingsFileHandler.SettingsExtension;
            FileGuid = fileGuid;
            streams.Clear();
            // The stream list is copied here and written again into the settings file at Close.
            streams.AddRange(recordedStreams);
            timeStampOffset = -1;
            lastTimeStamp = 0;

            writer.Open(DataFileName);
            writer.WriteFileHdr(new FileHeader
            {
                DateTicks = DateTime.Now.Ticks,
                ProgramName = programName,
                ProgramVersion = programVersion,
                Guid = fileGuid,
                Comment = comment ?? string.Empty,
            });

            // All streams go into one continuous recording with ID 0, starting at time 0.
            var header = new RecordingHeader { RecordingID = 0, RecordingType = "Continuous", Label = "Recording 0", TimeStamp = 0 };
            foreach (StreamSettings stream in streams)
            {
                AddStream(header, stream.StreamID.Guid, stream.InfoStream);
            }
            // Written after every stream has been added to the header.
            writer.WriteRecordingHdr(header);
        }

        private static void AddStream(RecordingHeader header, Guid stream, InfoStreamBase info)
        {
            // Stream info of any other type adds nothing to the header.
            switch (info)
            {
                case InfoStreamAnalog analog:
                    header.AddAnalogStream(stream, analog.SourceStream, analog.DataSubType, analog.Label);
                    foreach (InfoChannel channel in analog.Entities.GetItems().Values) header.AddAnalogStreamChannel(stream, channel);
                    break;
                case InfoStreamSegment segment:
                    header.AddSegmentStream(stream, segment.SourceStream, segment.DataSubType, segment.Label);
                    foreach (InfoSegment entity in segment.Entities.GetItems().Values) header.AddSegmentStreamEntity(stream, entity);
                    break;
                case InfoStreamEvent evt:
                    header.AddEventStream(stream, evt.SourceStream, evt.DataSubType, evt.Label);
                    foreach (InfoEvent entity in evt.Entities.GetItems().Values) header.AddEventStreamEntity(stream, entity);
                    break;
                case InfoStreamTimeStamp timeStamp:
                    header.AddTimeStampStream(stream, timeStamp.SourceStream, timeStamp.DataSubType, timeStamp.Label);
                    foreach (InfoTimeStamp entity in timeStamp.Entities.GetItems().Values) header.AddTimeStampStreamEntity(stream, entity);
                    break;
                case InfoStreamFrame frame:
                    header.AddFrameStream(stream, frame.SourceStream, frame.DataSubType, frame.Label);
                    foreach (InfoFrame entity in frame.Entities.GetItems().Values) header.AddFrameStreamEntity(stream, entity);
                    break;
            }
        }

        private long Shift(long timeStamp)
        {
            // Example: with SubtractFirstTimeStamp set, a first stamp of 5000 fixes the offset at
            // 5000, so 5000 becomes 0 and a later 7000 becomes 2000; without it the offset is 0
            // and times stay as they are.
            if (timeStampOffset < 0)
            {
                timeStampOffset = SubtractFirstTimeStamp ? timeStamp : 0;
            }
            return timeStamp - timeStampOffset;
        }

        public void WritePacket(Guid stream, RawDataPacket<int> packet)
        {
            // Each channel chunk is written with its own shifted time stamp.
            foreach (var chunk in packet.Data.Values)
            {
                writer.WriteAnalog(stream, chunk.ID, Shift(chunk.TimeStamp), chunk.Data, sizeof(int));
            }
            // The packet's To time marks the end of its data; on a fresh recording with no chunks,
            // it is the value that fixes the offset.
            lastTimeStamp = Math.Max(lastTimeStamp, Shift(packet.To));
        }

        public void WriteSegment(Guid stream, DataSegment<int> segment)
        {
            writer.WriteSegment(stream, segment.SegmentID, Shift(segment.TimeStamp), segment.Segments, sizeof(int), segment.Tag);
            // A segment raises the last time only by its start time.
            lastTimeStamp = Math.Max(lastTimeStamp, Shift(segment.TimeStamp));
        }

        public void WriteEvent(Guid stream, DataEvent<int> evt)
        {
            writer.WriteEvent(stream, evt.EventID, Shift(evt.TimeStamp), evt.Duration, evt.Info, sizeof(int));
            // An event ends at its start plus its duration: for example, start 1000 and duration
            // 200 raise lastTimeStamp to the shifted 1200.
            lastTimeStamp = Math.Max(lastTimeStamp, Shift(evt.TimeStamp + evt.Duration));
        }

        public void WriteTimeStamps(Guid stream, DataTimeStamp timeStamps)
        {
            var shifted = new TimeStamp[timeStamps.TimeStamps.Length];
            for (int i = 0; i < shifted.Length; i++)
            {
                // Each stamp is shifted by the same offset as all other data.
                shifted[i] = new TimeStamp(Shift(timeStamps.TimeStamps[i].Timestamp), timeStamps.TimeStamps[i].Tag);
            }
            writer.WriteTimeStamp(stream, timeStamps.TimeStampID, Shift(timeStamps.From), Shift(timeStamps.To), shifted);
            lastTimeStamp = Math.Max(lastTimeStamp, Shift(timeStamps.To));
        }

        /// <summary>
        /// Finishes the raw data file and writes the settings file of the recording.
        /// </summary>
        public void Close(DataFileInfo dataFileInfo, RecorderSettingsXmlHeader settingsHeader, string experimentXml)
        {
            // The raw file is finished with the last time before it is closed.
            writer.FinishRecording(lastTimeStamp);
            writer.Close();

            dataFileInfo.TimeOffsetLastRecordedData = lastTimeStamp;
            var settings = new StreamSettingsPersistent(dataFileInfo);
            settings.AllSettings.AddRange(streams);
            // The settings header takes the GUID of the raw data file, so the two files belong
            // together.
            settingsHeader.Guid = FileGuid;

            // The root holds the header and the stream settings, then the experiment if there is
            // one.
            var root = new XElement("Recording", XElement.Parse(settingsHeader.GetXmlString()), XElement.Parse(settings.ToXmlString()));
            if (!string.IsNullOrEmpty(experimentXml))
            {
                root.Add(XElement.Parse(experimentXml));
            }
            // Save replaces any existing file of that name.
            new XDocument(root).Save(SettingsFileName);
        }

        /// <summary>
        /// Writes the settings page beside the recording (<c>base.html</c>): a link to the raw data file and the settings
        /// of each instrument (html snippets; an instrument without settings to show gives an empty one).
        /// </summary>
        public void WriteSettingsHtml(string title, IEnumerable<string> instrumentSettingsHtml)
        {
            // Only the file name is linked; it resolves because the page is written in the same
            // folder.
            string dataFileName = Path.GetFileName(DataFileName);
            var list = new XElement("ul");
            HtmlHelper.AddListElementLink(list, dataFileName, dataFileName);
            // Null or empty snippets are left out.
            foreach (string html in instrumentSettingsHtml.Where(html => !string.IsNullOrEmpty(html)))
            {
                HtmlHelper.AddListElementValue(list, html);
            }
            var doc = new XDocument(new XElement("html", new XElement("body", new XElement("h1", title), list)));
            HtmlHelper.WriteHtmlDocument(doc, PathWithBaseFileName + "." + RecorderSettings.HtmlFileExtension);
        }
    }
}
