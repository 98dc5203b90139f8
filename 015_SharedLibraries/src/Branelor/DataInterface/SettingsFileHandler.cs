/*
 * Reads a recording's XML settings file, named after its base name with the "msrs" extension
 * inside the recording folder, and turns it into a recorder header and persistent stream settings.
 * Both public methods load the document, require a RecorderSettingsHeader element under the root
 * and parse it into the shared header field, which the RecorderSettingsHeader property exposes.
 * GetOriginalFileName then reads only the Experiment section. OpenSettingsFile also parses the
 * stream settings with the configuration file, sets layouts, copies header values and loads start
 * and stop triggers from the "Recorder" instrument. Exceptions raised while loading or parsing
 * come back as failed ResultTuple values.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Diagnostics;
using CaldaNor;
using NorneMex.Core.Streams;
using NorneMex.Core.Instruments.TriggerHandling;

namespace Branelor.DataInterface
{
    /// <summary>
    /// FileIO utility class for a setting file that stores all settings of a data recording.
    /// </summary>
    public class SettingsFileHandler
    {
        /// <summary>
        /// Default extension for a settings file <see cref="SettingsFileHandler"/>.
        /// </summary>
        public static readonly string SettingsExtension = "msrs";

        string recordingFilePath;
        string configFilePath;

        /// <summary>
        /// Because it is passed as an out argument to the header parser, every call that reaches
        /// that parse replaces it, even when the parse fails.
        /// </summary>
        RecorderSettingsXmlHeader recorderSettingsHeader;

        /// <summary>
        /// Get the RecorderSettingsHeader which is part of the file <see cref="SettingsFileHandler"/>.
        /// </summary>
        public RecorderSettingsXmlHeader RecorderSettingsHeader
        {
            get { return recorderSettingsHeader; }
        }

        /// <summary>
        /// Constructs the file handler.
        /// </summary>
        /// <param name="filePath"> path of the settings file </param>
        /// <param name="cfgFilePath"> path of the configuration file (MC_Rack.cfg) for the persistent settings</param>
        public SettingsFileHandler(string filePath, string cfgFilePath)
        {
            recordingFilePath = filePath;
            configFilePath = cfgFilePath;
            // Gives the property a non-null value before any file has been read.
            recorderSettingsHeader = new RecorderSettingsXmlHeader();
        }

        /// <summary>
        /// Get the OriginalFilename value from the settings file for a passed base file name.
        /// </summary>
        /// <param name="baseFileName"> base file name without path </param>
        /// <param name="originalFileName"> original filename is filled in </param>
        /// <returns>
        /// Type: <see cref="ResultTuple"/>
        /// </returns>
        public ResultTuple GetOriginalFileName(string baseFileName, out string originalFileName)
        {
            String settingsFileName = baseFileName + "." + SettingsExtension;

            // recordingFilePath is the folder, so base "rec_01" in folder "C:\data" resolves to
            // "C:\data\rec_01.msrs".
            string settingsFilePath = System.IO.Path.Combine(recordingFilePath, settingsFileName);

            // The out value must be set on every path; an empty string means no name was read.
            originalFileName = string.Empty;

            try
            {
                XDocument doc = XDocument.Load(settingsFilePath);

                if (doc.Root.Element("RecorderSettingsHeader") == null)
                {
                    return ResultTuple.CreateFailTuple("XML element RecorderSettingsHeader not found");
                }
                else
                {
                    // The element is written back to XML text because the header parser takes a
                    // string.
                    ResultTuple result = RecorderSettingsXmlHeader.FromXmlString(doc.Root.Element("RecorderSettingsHeader").ToString(), out recorderSettingsHeader);
                    if (result.IsOK())
                    {
                        // If Experiment exists but lacks OriginalFileName, GetOriginalFilename
                        // throws NullReferenceException; it is caught here so a valid header still
                        // yields a success result with an empty name.
                        try
                        {
                            originalFileName = GetOriginalFilename(doc.Root);
                        }
                        catch (NullReferenceException e)
                        {
                            System.Diagnostics.Trace.TraceWarning("LoadOriginalFilename failed: " + e.Message);
                        }
                    }
                    // This is the header parse result; when it failed, originalFileName stays
                    // empty.
                    return result;
                }
            }
            catch (XmlException xmlEx)
            {
                originalFileName = string.Empty;
                return ResultTuple.CreateFailTuple("Invalid settings file data format in file: " + settingsFilePath + "\n" + xmlEx.Message);
            }
            catch (Exception e)
            {
                // Covers other load failures, such as a missing file, and returns only the
                // exception message.
                originalFileName = string.Empty;
                return ResultTuple.CreateFailTuple(e.Message);
            }
        }

        /// <summary>
        /// Opens a settings file for a passed base file name.
        /// </summary>
        /// <remarks>
        /// If a stream is not successfully serialized e.g. because an extension dll doe not exist, the function does not return and error but logs a warning.<br/>
        /// The deserialized Streams ist returned in streamSettings.
        /// </remarks>
        /// <param name="baseFileName"> base file name without path </param>
        /// <param name="streamSettingsPersistent"> File content is filled in </param>
        /// <returns>
        /// Type: <see cref="ResultTuple"/>
        /// </returns>
        public ResultTuple OpenSettingsFile(string baseFileName, out StreamSettingsPersistent streamSettingsPersistent)
        {
            String settingsFileName = baseFileName + "." + SettingsExtension;
            string settingsFilePath = System.IO.Path.Combine(recordingFilePath, settingsFileName);

            // Stays null when the header is missing or fails to parse.
            streamSettingsPersistent = null;

            try
            {
                XDocument doc = XDocument.Load(settingsFilePath);

                if (doc.Root.Element("RecorderSettingsHeader") == null)
                {
                    return ResultTuple.CreateFailTuple("XML element RecorderSettingsHeader not found");
                }
                else
                {
                    ResultTuple result = RecorderSettingsXmlHeader.FromXmlString(doc.Root.Element("RecorderSettingsHeader").ToString(), out recorderSettingsHeader);
                    if (result.IsOK())
                    {
                        // A missing StreamSettingsPersistent element throws here and ends in the
                        // general catch. The result of this parse is only checked further down,
                        // after layouts and header values are applied.
                        ResultTuple resultStreamToString = StreamSettingsPersistent.FromXmlString(doc.Root.Element("StreamSettingsPersistent").ToString(), out streamSettingsPersistent, configFilePath);

                        // Only version 1 settings get their layouts set here. Other versions keep
                        // whatever the parser assigned.
                        if (streamSettingsPersistent.Version == 1)
                        {
                            foreach (StreamSettings setting in streamSettingsPersistent.AllSettings)
                            {
                                EnStreamType StreamType = setting.StreamID.StreamType;
                                EnStreamSpecificType StreamSpecificType = setting.StreamID.SpecificType;

                                // Voltage streams of Client, Vega or VegaTriggered type use the
                                // main layout, as do Current/Server, Quality/Quality and
                                // TbsiQuality/TBSI. Events use the event layout and SpikeDetector
                                // Short, LL or SmG the spike layout. Any other combination keeps
                                // its MeaLayout.
                                if ((StreamType == EnStreamType.Voltage) &&
                                    ((StreamSpecificType == EnStreamSpecificType.Client) || (StreamSpecificType == EnStreamSpecificType.Vega) ||
                                    (StreamSpecificType == EnStreamSpecificType.VegaTriggered)))
                                {
                                    setting.MeaLayout = streamSettingsPersistent.RecorderDataFileSettings.GetLayout();
                                }
                                else if ((StreamType == EnStreamType.Current) && (StreamSpecificType == EnStreamSpecificType.Server))
                                {
                                    setting.MeaLayout = streamSettingsPersistent.RecorderDataFileSettings.GetLayout();
                                }
                                else if (StreamType == EnStreamType.Event)
                                {
                                    setting.MeaLayout = streamSettingsPersistent.RecorderDataFileSettings.GetEventLayout();
                                }
                                else if ((StreamType == EnStreamType.SpikeDetector) &&
                                    ((StreamSpecificType == EnStreamSpecificType.Short) || (StreamSpecificType == EnStreamSpecificType.LL) ||
                                    (StreamSpecificType == EnStreamSpecificType.SmG)))
                                {
                                    setting.MeaLayout = streamSettingsPersistent.RecorderDataFileSettings.GetSpikeLayout();
                                }
                                else if ((StreamType == EnStreamType.Quality) && (StreamSpecificType == EnStreamSpecificType.Quality))
                                {
                                    setting.MeaLayout = streamSettingsPersistent.RecorderDataFileSettings.GetLayout();
                                }
                                else if ((StreamType == EnStreamType.TbsiQuality) && (StreamSpecificType == EnStreamSpecificType.TBSI))
                                {
                                    setting.MeaLayout = streamSettingsPersistent.RecorderDataFileSettings.GetLayout();
                                }
                            }
                        }

                        // Copies the header's guid, date and culture so that readers of
                        // RecorderDataFileSettings, such as
                        // SettingsFileInfo.GetSettingsFileInfoForFileList, see them.
                        streamSettingsPersistent.RecorderDataFileSettings.FileGuid = recorderSettingsHeader.Guid;
                        streamSettingsPersistent.RecorderDataFileSettings.FileDate = recorderSettingsHeader.FileDate;
                        streamSettingsPersistent.RecorderDataFileSettings.CultureName = recorderSettingsHeader.CultureName;

                        // A stream parse failure replaces the successful header result; otherwise
                        // a fresh OK result is returned.
                        if (!resultStreamToString.IsOK())
                        {
                            result = ResultTuple.CreateFailTuple("Failed to serialize XML: " + resultStreamToString.Message);
                        }
                        else
                        {
                            result = ResultTuple.CreateOkTuple();
                        }

                        // Trigger setup is optional: missing elements along its path throw
                        // NullReferenceException, which is only logged and leaves the result
                        // unchanged. An unknown trigger type name or a malformed guid throws a
                        // different exception, which the general catch turns into a failure with
                        // null settings.
                        try
                        {
                            LoadRecorderSettings(doc.Root, streamSettingsPersistent);
                        }
                        catch (NullReferenceException e)
                        {
                            System.Diagnostics.Trace.TraceWarning("LoadRecorderSettings for " + settingsFilePath + " failed: " + e.Message);
                        }
                    }

                    // When the header parse failed, its failure is returned and
                    // streamSettingsPersistent is still null.
                    return result;
                }
            }
            catch (XmlException xmlEx)
            {
                // Reset because the stream parse may already have assigned it before the
                // exception.
                streamSettingsPersistent = null;
                return ResultTuple.CreateFailTuple("Invalid settings file data format in file: " + settingsFilePath + "\n" + xmlEx.Message);
            }
            catch (Exception e)
            {
                streamSettingsPersistent = null;
                return ResultTuple.CreateFailTuple(e.Message);
            }
        }

        /// <summary>
        /// Returns an empty string when there is no Experiment element. If Experiment exists but
        /// OriginalFileName does not, the Value access throws NullReferenceException for the caller
        /// to handle.
        /// </summary>
        private string GetOriginalFilename(XElement root)
        {

            XElement experimentElem = root.Element("Experiment");

            if (experimentElem != null)
            {
                return experimentElem.Element("OriginalFileName").Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Every Instrument whose UniqueName is "Recorder" is applied, so with several such entries
        /// the last one wins. A missing Instruments, ID, UniqueName, Settings, RecorderSettings or
        /// TriggerSetup element throws NullReferenceException, which OpenSettingsFile only logs.
        /// </summary>
        private void LoadRecorderSettings(XElement root, StreamSettingsPersistent streamSettingsPersistent)
        {
            // Load the trigger settings from the Experiment section of the settings file.

            XElement experimentElem = root.Element("Experiment");

            if (experimentElem != null)
            {
                foreach (XElement inst in experimentElem.Element("Instruments").Elements("Instrument"))
                {
                    if (inst.Element("ID").Element("UniqueName").Value == "Recorder")
                    {
                        XElement triggerElem = inst.Element("Settings").Element("RecorderSettings").Element("TriggerSetup");
                        // Start is loaded before stop, but the two write separate fields, so their
                        // order does not change the outcome.
                        LoadStartTriggerSettings(streamSettingsPersistent, triggerElem);
                        LoadStopTriggerSettings(streamSettingsPersistent, triggerElem);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the start trigger type and stream guid into RecorderDataFileSettings, leaving
        /// either one unchanged when its element is absent.
        /// </summary>
        private void LoadStartTriggerSettings(StreamSettingsPersistent streamSettingsPersistent, XElement triggerElem)
        {
            XElement startElem = triggerElem.Element("StartTriggerConfiguration");

            if (startElem != null)
            {
                XElement triggerType = startElem.Element("TriggerType");
                if (triggerType != null)
                {
                    // An empty TriggerType keeps the previous start trigger type.
                    if (triggerType.Value != "")
                    {
                        // Enum.Parse needs a name or number that EnTriggerType accepts, matched
                        // case-sensitively. Any other text throws ArgumentException.
                        EnTriggerType startTriggerType = (EnTriggerType)Enum.Parse(typeof(EnTriggerType), triggerType.Value);
                        streamSettingsPersistent.RecorderDataFileSettings.StartTriggerType = startTriggerType;
                    }
                }

                // A StartTriggerConfiguration without EventStreamIDStart throws
                // NullReferenceException here, even though a missing Guid child below it is
                // tolerated.
                XElement startTriggerGuid = startElem.Element("EventStreamIDStart").Element("Guid");
                if (startTriggerGuid != null)
                {
                    // Guid.Parse throws FormatException on text that is not a guid, and that fails
                    // the whole OpenSettingsFile call.
                    Guid triggerGuid = Guid.Parse(startTriggerGuid.Value);
                    streamSettingsPersistent.RecorderDataFileSettings.StartTriggerStreamGuid = triggerGuid;
                }
            }
        }

        /// <summary>
        /// Mirrors LoadStartTriggerSettings for StopTriggerConfiguration and EventStreamIDStop,
        /// filling the stop trigger fields.
        /// </summary>
        private void LoadStopTriggerSettings(StreamSettingsPersistent streamSettingsPersistent, XElement triggerElem)
        {
            XElement stopElem = triggerElem.Element("StopTriggerConfiguration");

            if (stopElem != null)
            {
                XElement triggerType = stopElem.Element("TriggerType");
                if (triggerType != null)
                {
                    // An empty TriggerType keeps the previous stop trigger type.
                    if (triggerType.Value != "")
                    {
                        EnTriggerType stopTriggerType = (EnTriggerType)Enum.Parse(typeof(EnTriggerType), triggerType.Value);
                        streamSettingsPersistent.RecorderDataFileSettings.StopTriggerType = stopTriggerType;
                    }
                }
                // As with the start trigger, a missing EventStreamIDStop throws, while a missing
                // Guid child leaves StopTriggerStreamGuid unchanged.
                XElement stopTriggerGuid = stopElem.Element("EventStreamIDStop").Element("Guid");
                if (stopTriggerGuid != null)
                {
                    Guid triggerGuid = Guid.Parse(stopTriggerGuid.Value);
                    streamSettingsPersistent.RecorderDataFileSettings.StopTriggerStreamGuid = triggerGuid;
                }
            }
        }
    }
}
