/*
 * Reads a recorded data file through the stream-file library and serves it through the raw-data
 * reader interface. OpenLorrevexFile must run first. It opens the file, picks an MEA layout, walks
 * the file's buffers to build stream settings and the single recording header (recording 0), and,
 * unless it is only listing files, scans the data to size every channel. All per-stream state is
 * kept in dictionaries keyed by stream Guid: the library stream, the chunk or event cursor, and
 * the read flags. The read methods follow a reset-then-read pattern: SetReaderPosition arms a
 * stream, and each ReadNext call decodes one chunk, spike or event and moves that stream's cursor
 * on.
 */
using MC_StreamNetLib;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using Branelor.RawDataFileIO;
using CaldaNor;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Streams;

namespace Branelor.DataInterface
{
    /// <summary>
    /// Holds one open file at a time. A new OpenLorrevexFile call replaces the per-stream
    /// dictionaries, so state tied to a stream Guid does not survive a reopen. Only recording 0
    /// exists, and every sample, segment and event read is served as int only.
    /// </summary>
    public class LorrevexFileHandler : IRawDataReader
    {
        /// <summary>
        /// Numbered to match the integer from fileNet.GetSourceType, which is cast straight to this
        /// enum. A value outside 0..4 still casts without error and, like every type other than a
        /// plain or Headstage-defined layout, takes the MEA-name branch.
        /// </summary>
        private enum MeaSourceType
        {
            PlainLayout = 0,
            MeaLayout = 1,
            DoubleMeaLayout = 2,
            DefinedLayout = 3,
            unknownSourceType = 4
        }

        /// <summary>
        /// Each digital sample is a 16-bit word with one line per bit, so digital bit events use
        /// IDs 0 to 15. The same range acts as the channel list of the dig_evt1 stream in
        /// SetReaderPosition and ReadNextAnalog.
        /// </summary>
        private const int BitCountOfDigitalAnalogChannel = 16;

        /// <summary>
        /// Per stream, set true by SetReaderPosition so that the next read restarts from the first
        /// chunk or event instead of the current cursor. For a spike timestamp stream, the flag of
        /// its cutout stream is set instead.
        /// </summary>
        private Dictionary<Guid, bool> readFirstChunk;
        /// <summary>
        /// Current chunk cursor per sampled stream. In ReadNextAnalog it already points one chunk
        /// past the data held in arrMultiplexedData once that chunk has been decoded, which is how
        /// the Last flag is known early.
        /// </summary>
        private Dictionary<Guid, CMC_ChunkNet> chunkNet;
        /// <summary>
        /// Library stream per stream Guid. Several Guids can point to the same library stream:
        /// spike cutouts and their timestamps, and also the digital samples and their dig_evt1
        /// bit-event stream.
        /// </summary>
        private Dictionary<Guid, CMC_StreamNet> streamNet;
        private CMC_StreamFileNet fileNet;
        /// <summary>
        /// Last decoded chunk per stream, held as interleaved samples with ADZero already
        /// subtracted. It is kept so that each channel of the chunk can be cut out of it in turn
        /// without reading the chunk again.
        /// </summary>
        private Dictionary<Guid, int[]> arrMultiplexedData;
        /// <summary>
        /// Per stream and channel HWID, records whether that channel was already read from the
        /// current chunk. ReadNextAnalog loads a new chunk only when every flag is true, and it
        /// refuses a second read of a channel until the others have caught up.
        /// </summary>
        private Dictionary<Guid, Dictionary<int, bool>> channelReaded;
        /// <summary>
        /// Time of the current chunk per stream, in ticks counted from fileStartTimeStampTicks.
        /// </summary>
        private Dictionary<Guid, long> timeStampTicks;

        /// <summary>
        /// Per spike cutout stream, maps a segment entity ID (0, 1, ... over the shown channels) to
        /// its channel HWID. SetStreamSettingsSpikeCutoutInfo fills it.
        /// </summary>
        private Dictionary<Guid, Dictionary<int, int>> mapSegmentIdToChannelId;
        /// <summary>
        /// Current spike event per cutout stream. It stays on the next spike of the channel being
        /// read, or holds an empty object once no spike is left.
        /// </summary>
        private Dictionary<Guid, CMC_EvtSpikeNet> evtSpikeNet;
        /// <summary>
        /// Maps a spike timestamp stream Guid to the cutout stream Guid it is served from.
        /// Timestamps are read as the times of the cutout segments.
        /// </summary>
        private Dictionary<Guid, Guid> mapTimestampStreamGuidToCutoutStreamGuid;
        /// <summary>
        /// Per spike cutout stream, maps the channel ID that a spike event reports through
        /// GetChannel to its hardware ID. It is used to skip spikes that belong to other channels.
        /// </summary>
        private Dictionary<Guid, Dictionary<int, int>> BufferIndexToHWID;

        /// <summary>
        /// Per event stream, maps an event entity ID (counted over shown channels from 0) to the
        /// channel HWID.
        /// </summary>
        private Dictionary<Guid, Dictionary<int, int>> mapEventIdToChannelId;
        /// <summary>
        /// Current trigger event cursor per event stream.
        /// </summary>
        private Dictionary<Guid, CMC_EvtTriggerNet> evtTriggerNet;

        /// <summary>
        /// Next unread index into each bit's list in digitalChannelBitEvents. SetReaderPosition on
        /// the dig_evt1 stream resets it.
        /// </summary>
        private Dictionary<int, int> digitalChannelBitEventsCurrentPointer = new Dictionary<int, int>();
        /// <summary>
        /// Level-change events per digital bit 0..15. They are built once, when the file is opened,
        /// from a full scan of the digital stream. The map is replaced only when a digital buffer
        /// is processed with data scanning on.
        /// </summary>
        private Dictionary<int, List<DataEvent<int>>> digitalChannelBitEvents = new Dictionary<int, List<DataEvent<int>>>();

        private string dataFilePath;
        /// <summary>
        /// Folder that holds the MEA layout XML files loaded by OpenLorrevexFile.
        /// </summary>
        private readonly string configFilePath;
        /// <summary>
        /// Stream settings built by OpenLorrevexFile and handed out by GetStreamSettings.
        /// </summary>
        private StreamSettingsPersistent streamSettingsPersistent;

        /// <summary>
        /// Names of the spike buffers met during the open, later joined into the spike cutout
        /// tooltip.
        /// </summary>
        private List<String> spikeBufferNames;

        /// <summary>
        /// Rebuilt only when the open finishes without stream errors. A failed open leaves the
        /// header of any earlier open in place.
        /// </summary>
        public FileHeader FileHdr { get; private set; }
        /// <summary>
        /// After OpenLorrevexFile it holds one entry, key 0. That is why every read method checks
        /// RecordingHdr[0] and why SetReaderPosition rejects any other recording number.
        /// </summary>
        public Dictionary<int, RecordingHeader> RecordingHdr { get; private set; }
        /// <summary>
        /// Returns a fresh list of the recording keys, so callers cannot change RecordingHdr
        /// through it. It throws NullReferenceException before OpenLorrevexFile has run, because
        /// RecordingHdr is still null.
        /// </summary>
        public List<int> Recordings
        {
            get { return new List<int>(RecordingHdr.Keys); }
        }

        private List<DataEvent<int>> eventList = new List<DataEvent<int>>();

        /// <summary>
        /// Local tick count of the file start. Every chunk, spike and event time is stored relative
        /// to it, so a time of 0 means the first instant of the recording.
        /// </summary>
        private long fileStartTimeStampTicks;

        /// <summary>
        /// Only stores the paths. Nothing is read until OpenLorrevexFile is called.
        /// </summary>
        public LorrevexFileHandler(string dataFilePath, string configFilePath)
        {
            this.dataFilePath = dataFilePath;
            this.configFilePath = configFilePath;
        }

        /// <summary>
        /// Returns a fail tuple in three cases: the file cannot be opened (lorrevexFileInfo is then
        /// null), any stream's data cannot be sized, or no MEA layout was found; in the last two
        /// cases lorrevexFileInfo is still filled. With loadingFileList true the data is never
        /// scanned. Channel sizes, cutout counts and digital bit events then stay unset, and only
        /// header-level facts are gathered.
        /// </summary>
        public ResultTuple OpenLorrevexFile(ExperimentFileInfo info, bool loadingFileList, out LorrevexFileInfo lorrevexFileInfo)
        {
            // The per-stream maps are replaced here, so state for Guids from an earlier open is
            // dropped. The digital bit-event maps are the exception: they are replaced only when a
            // digital buffer is scanned.
            spikeBufferNames = new List<string>();

            var rh = new RecordingHeader();
            RecordingHdr = new Dictionary<int, RecordingHeader> { { 0, rh } };
            // Resets the header before the Set...Header helpers below add stream entries to it.
            InitRecordingHeader(rh);
            readFirstChunk = new Dictionary<Guid, bool>();
            chunkNet = new Dictionary<Guid, CMC_ChunkNet>();
            streamNet = new Dictionary<Guid, CMC_StreamNet>();
            fileNet = new CMC_StreamFileNet();
            channelReaded = new Dictionary<Guid, Dictionary<int, bool>>();
            timeStampTicks = new Dictionary<Guid, long>();
            arrMultiplexedData = new Dictionary<Guid, int[]>();

            mapSegmentIdToChannelId = new Dictionary<Guid, Dictionary<int, int>>();
            evtSpikeNet = new Dictionary<Guid, CMC_EvtSpikeNet>();
            mapTimestampStreamGuidToCutoutStreamGuid = new Dictionary<Guid, Guid>();
            BufferIndexToHWID = new Dictionary<Guid, Dictionary<int, int>>();

            mapEventIdToChannelId = new Dictionary<Guid, Dictionary<int, int>>();
            evtTriggerNet = new Dictionary<Guid, CMC_EvtTriggerNet>();

            streamSettingsPersistent = new StreamSettingsPersistent();

            var mdfFileName = info.FileName;
            var filepath = Path.Combine(info.FileDirectory, mdfFileName);
            // Only FORNET_OK counts as success. Any other result is traced as a warning and ends
            // in the generic fail tuple at the bottom.
            var fileOpenResult = fileNet.OpenFile(filepath);

            if (fileOpenResult == FileOpenResultNet.FORNET_OK)
            {
                // This start time fixes the relative time base used by every read. This instance
                // is disposed once its ticks are taken, and the start time is fetched again below
                // for the header.
                CMC_TimeStampNet streamStartTime = fileNet.GetStartTime();
                fileStartTimeStampTicks = streamStartTime.GetLocalDateTimeTicks();
                streamStartTime.Dispose();

                CMC_LayoutNet layout = fileNet.GetLayout();

                var lorrevexInfo = new LorrevexFileInfo();

                string meaName;
                // The raw source type is cast to the local enum. Plain layouts, and defined
                // layouts whose first MEA is named Headstage, carry no usable MEA name, so a
                // linear layout is chosen from the channel count instead.
                var sourceType = (MeaSourceType)fileNet.GetSourceType();
                if (sourceType == MeaSourceType.PlainLayout || (sourceType == MeaSourceType.DefinedLayout && layout.GetNameOfConfigMEA(0) == "Headstage"))
                {
                    short totalChannels = fileNet.GetTotalChannels();
                    short totalChannelsOnDevice = totalChannels;
                    short maxAnalogChannelCount = fileNet.GetElectrodeChannels();
                    // Only powers of two from 2 to 256 name a linear layout. Otherwise the
                    // electrode channel count is tried: a file with 68 total channels and 64
                    // electrode channels becomes Linear64, while 60 electrode channels fall
                    // through to MEA_unknown.
                    if (!(totalChannels == 2 || totalChannels == 4 || totalChannels == 8 || totalChannels == 16 ||
                          totalChannels == 32 || totalChannels == 64 ||
                          totalChannels == 128 || totalChannels == 256))
                    {
                        totalChannelsOnDevice = maxAnalogChannelCount;
                    }
                    switch (totalChannelsOnDevice)
                    {
                        case 256:
                            meaName = "Linear256";
                            break;
                        case 128:
                            meaName = "Linear128";
                            break;
                        case 64:
                            meaName = "Linear64";
                            break;
                        case 32:
                            meaName = "Linear32";
                            break;
                        case 16:
                            meaName = "Linear16";
                            break;
                        case 8:
                            meaName = "Linear8";
                            break;
                        case 4:
                            meaName = "Linear4";
                            break;
                        case 2:
                            meaName = "Linear2";
                            break;
                        default:
                            meaName = "MEA_unknown";
                            break;
                    }
                }
                else
                {
                    // Maps the name of the first configured MEA to a layout file name. A name
                    // missing from the table gives MEA_unknown, which skips all stream setup
                    // below.
                    meaName = ProcessMeaName(layout.GetNameOfConfigMEA(0));
                }

                // Each 32-bit version word packs two numbers in its high and low 16 bits. For
                // example, a major word of 0x00030002 and a minor word of 0x00010000 give the
                // string 3.2.1.0.
                int major1 = fileNet.GetSoftwareVersionMajor() >> 16;
                int major2 = fileNet.GetSoftwareVersionMajor() & 0xFFFF;
                int minor1 = fileNet.GetSoftwareVersionMinor() >> 16;
                int minor2 = fileNet.GetSoftwareVersionMinor() & 0xFFFF;

                lorrevexInfo.SwVersion = string.Format("{0:d}.{1:d}.{2:d}.{3:d}",
                    major1, major2, minor1, minor2);
                streamSettingsPersistent.RecorderDataFileSettings.SwVersion = string.Format("{0:d}.{1:d}.{2:d}.{3:d}",
                    major1, major2, minor1, minor2);
                lorrevexInfo.DataSource = fileNet.GetDataSourceName();
                streamSettingsPersistent.RecorderDataFileSettings.DataSource = fileNet.GetDataSourceName();

                CMC_TimeStampNet recStartTime = fileNet.GetStartTime();
                CMC_TimeStampNet recStopTime = fileNet.GetStopTime();
                lorrevexInfo.StartTime = recStartTime.GetLocalDateTime();
                lorrevexInfo.StopTime = recStopTime.GetLocalDateTime();

                // The recording header keeps absolute local ticks. Duration divides the tick
                // difference by 10, the same scaling applied to every time stamp this class
                // returns.
                rh.TimeStamp = recStartTime.GetLocalDateTimeTicks();
                rh.Duration = (recStopTime.GetLocalDateTimeTicks() - recStartTime.GetLocalDateTimeTicks()) / 10;
                streamSettingsPersistent.RecorderDataFileSettings.DateTimeRecorderStart = recStartTime.GetLocalDateTime();
                streamSettingsPersistent.RecorderDataFileSettings.DateTimeRecorderStop = recStopTime.GetLocalDateTime();
                // long.MinValue marks the first and last recorded data offsets as not set.
                streamSettingsPersistent.RecorderDataFileSettings.TimeOffsetFirstRecordedData = long.MinValue;
                streamSettingsPersistent.RecorderDataFileSettings.TimeOffsetLastRecordedData = long.MinValue;

                // Mode 0 counts as triggered only when there is more than one sweep, and mode 1
                // always counts as triggered. Any other mode leaves IsTriggeredFile at its value
                // from the new LorrevexFileInfo.
                var recordingMode = fileNet.GetRecordingMode();
                var sweepCount = fileNet.GetSweepCount();
                if (recordingMode == 0)
                {
                    lorrevexInfo.IsTriggeredFile = sweepCount > 1;
                }
                else if (recordingMode == 1)
                {
                    lorrevexInfo.IsTriggeredFile = true;
                }

                // Stream errors are gathered one per line instead of stopping at the first one.
                // Every stream is therefore still configured, and all failures are reported
                // together.
                var errorMessages = string.Empty;
                // Stays null when the MEA name is unknown, and SetFileHeaderData turns that into a
                // fail result.
                MeaLayout oldMeaLayout = null;

                if (meaName != "MEA_unknown")
                {
                    // Loads, for example, Linear64.xml from configFilePath. The one loaded layout
                    // object is shared by the electrode, electrode filter, spike and electrode
                    // event streams.
                    var xmlPath = LorrevexFileHandler.GetXmlPath(configFilePath, meaName);
                    oldMeaLayout = new MeaLayout();
                    oldMeaLayout.Load(xmlPath);

                    lorrevexInfo.MeaName = oldMeaLayout.MeaName;

                    for (var i = 0; i < fileNet.GetStreamCount(); i++)
                    {
                        var stream = fileNet.GetStream(i);

                        var bufferId = stream.GetBufferID();
                        // The first four characters of the buffer ID choose the stream kind, and
                        // the last four are parsed as the instrument number. An ID shorter than
                        // four characters, or one with a non-numeric tail, throws. Buffers of any
                        // other kind are skipped.
                        var bufferType = bufferId.Substring(0, 4);

                        if (bufferType == "elec")
                        {
                            #region set electrode stream

                            SampledDataStreamSettings streamSetting = new SampledDataStreamSettings(EnStreamType.EnElectrodeStream, EnStreamSpecificType.EnAnalog, "Electrode Raw Data", cascadedMeaLayout: true);
                            // The stream Guid comes from the type, the specific type and the
                            // buffer ID. Every later lookup in this class uses it as the key.
                            streamSetting.StreamID.Guid = LorrevexGuidManager.GetGuidForStream(EnStreamType.EnElectrodeStream, EnStreamSpecificType.EnAnalog, bufferId);
                            var infoInstrument = new InstrumentIdentifier(int.Parse(bufferId.Substring(bufferId.Length - 4, 4)));
                            streamSetting.StreamID.SetSourceInstrument(infoInstrument);
                            streamSetting.InfoStream = new InfoStreamAnalog();
                            // The library stream must be registered under the Guid before
                            // SetDataOeigin runs, because that method looks the stream up by Guid.
                            streamNet[streamSetting.StreamID.Guid] = stream;
                            // store the stream to stream-net map
                            var selectedHwIDs = GetSelectedHwIDs(stream);

                            // The MEA is chosen from the first selected channel, so a stream with
                            // no channels throws here. All electrodes of that MEA form the channel
                            // list, and the selected HWIDs mark which of them were recorded.
                            var indexOfSelectedMea = layout.GetMeaNumber((UInt16)selectedHwIDs[0]);

                            var electrodeHwIDsOnMea = new List<int>(layout.GetElectrodeChannelHWIDsForMea(indexOfSelectedMea));

                            streamSetting.ChannelStateMap = new ChannelStateMap();
                            streamSetting.ChannelStateMap.GenerateMapFromHwIDs(electrodeHwIDsOnMea, selectedHwIDs);

                            streamSetting.MeaLayout = oldMeaLayout;
                            streamSetting.PhysicalUnitInfoHandler = new PhysicalUnitInfoHandler();
                            streamSetting.PhysicalUnitInfoHandler.SetSampleRate((decimal)stream.GetSampleRate());
                            // Convert from UnitsPerAD to our scientific notation
                            var convFactor = stream.GetUnitsPerAD();
                            // Multiplying by 1e12 with Exponent -12 keeps the scale as a large
                            // number. For example, 1e-7 per AD step is stored as 100000 with
                            // exponent -12.
                            streamSetting.PhysicalUnitInfoHandler.SetConversionFactorLorrevex( (decimal)(convFactor * 1e12) );
                            streamSetting.PhysicalUnitInfoHandler.Unit = "V";
                            streamSetting.PhysicalUnitInfoHandler.Exponent = -12;
                            // ADZero is kept in the unit handler, but the read path subtracts it
                            // from every raw sample, so the channel info reports 0.
                            streamSetting.PhysicalUnitInfoHandler.AdcZero = (int)stream.GetADZero();
                            streamSetting.PhysicalUnitInfoHandler.NumberOfAdcBits = (int)stream.GetADBits();

                            // Order matters here. The info stream needs ChannelStateMap, MeaLayout
                            // and the unit handler set above before it can build channel entities,
                            // and the recording header then copies those entities by HWID.
                            SetStreamSettingsAnalogInfo(streamSetting, bufferId);
                            SetStreamRecordingHeaderAnalog(streamSetting, selectedHwIDs, rh);
                            streamSettingsPersistent.AllSettings.Add(streamSetting);

                            // With several electrode buffers in one file, the one processed last
                            // sets these counts and the sample rate.
                            lorrevexInfo.TotalElectrodeChannels = electrodeHwIDsOnMea.Count;
                            lorrevexInfo.SelectedElectrodeChannels = selectedHwIDs.Count;

                            lorrevexInfo.ElectrodeSampleRate = (decimal)stream.GetSampleRate();
                            lorrevexInfo.ElectrodeRawData = true;

                            // Sizing walks every chunk of the stream, which is why it is skipped
                            // when only listing files.
                            if (!loadingFileList)
                            {
                                // A stream without a readable first chunk adds its message here.
                                // The open then returns a fail tuple once all streams are done.
                                var resultTupe = SetDataOeigin(selectedHwIDs, streamSetting, rh);
                                if (!resultTupe.IsOK())
                                {
                                    errorMessages += resultTupe.Message;
                                    errorMessages += "\n";
                                }
                            }

                            #endregion set electrode stream
                        }
                        else if (bufferType == "anlg")
                        {
                            #region set analog stream

                            SampledDataStreamSettings streamSetting = new SampledDataStreamSettings(EnStreamType.EnAnalogInStream, EnStreamSpecificType.EnAnalogIn, "Auxiliary Analog Data", false);
                            streamSetting.StreamID.Guid = LorrevexGuidManager.GetGuidForStream(EnStreamType.EnAnalogInStream, EnStreamSpecificType.EnAnalogIn, bufferId);
                            var infoInstrument = new InstrumentIdentifier(int.Parse(bufferId.Substring(bufferId.Length - 4, 4)));
                            streamSetting.StreamID.SetSourceInstrument(infoInstrument);
                            streamSetting.InfoStream = new InfoStreamAnalog();
                            streamNet[streamSetting.StreamID.Guid] = stream;

                            // store the stream to stream-net map
                            var selectedHwIDs = GetSelectedHwIDs(stream);

                            // Auxiliary analog channels are not tied to an MEA, so the full analog
                            // channel list from the layout forms the channel list.
                            var analogHwIDs = new List<int>(layout.GetAnalogChannelHWIDs());

                            streamSetting.ChannelStateMap = new ChannelStateMap();
                            streamSetting.ChannelStateMap.GenerateMapFromHwIDs(analogHwIDs, selectedHwIDs);

                            var labels = new Dictionary<int, Tuple<bool, string>>();

                            // Labels run A1, A2, ... in layout order, whichever channels were
                            // selected.
                            for (var i1 = 0; i1 < analogHwIDs.Count; i1++)
                            {
                                var label = new Tuple<bool, string>(true, "A" + (i1 + 1));
                                labels.Add(analogHwIDs[i1], label);
                            }

                            streamSetting.MeaLayout = MeaLayout.GetAuxiliaryChannelsLinearLayout(labels);

                            streamSetting.PhysicalUnitInfoHandler = new PhysicalUnitInfoHandler();
                            streamSetting.PhysicalUnitInfoHandler.SetSampleRate((decimal)stream.GetSampleRate());
                            // Convert from UnitsPerAD to our scientific notation
                            var convFactor = stream.GetUnitsPerAD();
                            streamSetting.PhysicalUnitInfoHandler.SetConversionFactorLorrevex((decimal)(convFactor * 1e12));
                            streamSetting.PhysicalUnitInfoHandler.Unit = "V";
                            streamSetting.PhysicalUnitInfoHandler.Exponent = -12;
                            streamSetting.PhysicalUnitInfoHandler.AdcZero = (int)stream.GetADZero();
                            streamSetting.PhysicalUnitInfoHandler.NumberOfAdcBits = (int)stream.GetADBits();

                            SetStreamSettingsAnalogInfo(streamSetting, bufferId);
                            SetStreamRecordingHeaderAnalog(streamSetting, selectedHwIDs, rh);
                            streamSettingsPersistent.AllSettings.Add(streamSetting);

                            lorrevexInfo.TotalAnalogChannels = analogHwIDs.Count;
                            lorrevexInfo.SelectedAnalogChannels = selectedHwIDs.Count;

                            lorrevexInfo.AnalogSampleRate = (decimal)stream.GetSampleRate();
                            lorrevexInfo.AnalogRawData = true;

                            if (!loadingFileList)
                            {
                                var resultTupe = SetDataOeigin(selectedHwIDs, streamSetting, rh);
                                if (!resultTupe.IsOK())
                                {
                                    errorMessages += resultTupe.Message;
                                    errorMessages += "\n";
                                }
                            }

                            #endregion set analog stream
                        }
                        else if (bufferType == "digi")
                        {
                            #region set digital stream

                            SampledDataStreamSettings streamSetting = new SampledDataStreamSettings(EnStreamType.EnDigitalInStream, EnStreamSpecificType.EnDigitalIn, "Digital Data", false);
                            streamSetting.StreamID.Guid = LorrevexGuidManager.GetGuidForStream(EnStreamType.EnDigitalInStream, EnStreamSpecificType.EnDigitalIn, bufferId);
                            var infoInstrument = new InstrumentIdentifier(int.Parse(bufferId.Substring(bufferId.Length - 4, 4)));
                            streamSetting.StreamID.SetSourceInstrument(infoInstrument);
                            streamSetting.InfoStream = new InfoStreamAnalog();
                            streamNet[streamSetting.StreamID.Guid] = stream;
                            var selectedHwIDs = GetSelectedHwIDs(stream);
                            var digitalHwIDs = new List<int>(layout.GetDigitalChannelHWIDs());

                            streamSetting.ChannelStateMap = new ChannelStateMap();
                            streamSetting.ChannelStateMap.GenerateMapFromHwIDs(digitalHwIDs, selectedHwIDs);

                            // Digital channels get a generated linear layout over the digital
                            // HWIDs instead of the loaded MEA layout.
                            streamSetting.MeaLayout = MeaLayout.GetStandardValidLinearLayout(digitalHwIDs, "Digital", "Single", 8);

                            streamSetting.PhysicalUnitInfoHandler = new PhysicalUnitInfoHandler();
                            streamSetting.PhysicalUnitInfoHandler.SetSampleRate((decimal)stream.GetSampleRate());
                            // Digital samples are bit words, so no physical conversion is set. The
                            // factor is 0 and the unit is unknown, which GetChannelInfo maps to
                            // enUnit.Unknown.
                            streamSetting.PhysicalUnitInfoHandler.ConversionFactors.ConversionFactor = decimal.Zero;
                            streamSetting.PhysicalUnitInfoHandler.Unit = "unknown";
                            streamSetting.PhysicalUnitInfoHandler.Exponent = 0;
                            streamSetting.PhysicalUnitInfoHandler.AdcZero = (int)stream.GetADZero();
                            streamSetting.PhysicalUnitInfoHandler.NumberOfAdcBits = (int)stream.GetADBits();

                            SetStreamSettingsAnalogInfo(streamSetting, bufferId);
                            SetStreamRecordingHeaderAnalog(streamSetting, selectedHwIDs, rh);
                            streamSettingsPersistent.AllSettings.Add(streamSetting);

                            lorrevexInfo.TotalDigitalChannels = digitalHwIDs.Count;
                            lorrevexInfo.SelectedDigitalChannels = selectedHwIDs.Count;

                            lorrevexInfo.DigitalSampleRate = (decimal)stream.GetSampleRate();
                            lorrevexInfo.DigitalRawData = true;

                            if (!loadingFileList)
                            {
                                var resultTupe = SetDataOeigin(selectedHwIDs, streamSetting, rh);
                                if (!resultTupe.IsOK())
                                {
                                    errorMessages += resultTupe.Message;
                                    errorMessages += "\n";
                                }
                            }

                            if (!loadingFileList)
                            {
                                // The scan goes through SetReaderPosition and ReadNextAnalog. It
                                // therefore needs the digital stream already in streamNet and in
                                // the header's analog streams, both done above. It reads the whole
                                // stream once and keeps every bit's level changes in memory.
                                digitalChannelBitEvents = GetEventsPerEventId(streamSetting.StreamID.Guid, 4);
                                foreach (var channelIdToEvents in digitalChannelBitEvents)
                                {
                                    // Each bit's read pointer starts at that bit's first event.
                                    digitalChannelBitEventsCurrentPointer[channelIdToEvents.Key] = 0;
                                }
                                var typeOfDigitalTrigger = MeaSubTypeNet.MEA_DIGITAL;
                                if (typeOfDigitalTrigger == MeaSubTypeNet.MEA_DIGITAL)
                                {
                                    // A separate event stream is built over the same library
                                    // stream. Its Guid is looked up under the key dig_evt1, and it
                                    // stays empty if that key is absent.
                                    var streamSettingEvent = new StreamSettings(EnStreamType.EnEventStream, EnStreamSpecificType.EnDigitalEvent, "Digital Events", false);
                                    Guid eventID;
                                    LorrevexGuidManager.lorrevexGuids.TryGetValue("dig_evt1", out eventID);
                                    streamSettingEvent.StreamID.Guid = eventID;
                                    streamSettingEvent.InfoStream = new InfoStreamEvent();
                                    streamNet[streamSettingEvent.StreamID.Guid] = stream;
                                    // Only bits that changed at least once become channels of this
                                    // event stream. A bit that stayed constant the whole time gets
                                    // no entity.
                                    var electrodeHWIds = digitalChannelBitEvents.Where(pair => pair.Value.Count > 0).Select(pair => pair.Key).ToList();
                                    streamSettingEvent.ChannelStateMap = new ChannelStateMap();
                                    streamSettingEvent.ChannelStateMap.GenerateMapFromHwIDs(electrodeHWIds, electrodeHWIds);
                                    streamSettingEvent.MeaLayout = MeaLayout.GetStandardValidLinearLayout(electrodeHWIds, "Digital", "Single", 8);
                                    // No channel name is passed, so the subtype is decided by
                                    // MEA_DIGITAL and comes out as DigitalBit.
                                    SetStreamSettingsEventInfo(streamSettingEvent, bufferId, typeOfDigitalTrigger);
                                    SetRecordingHeaderEvent(streamSettingEvent, rh);
                                    streamSettingsPersistent.AllSettings.Add(streamSettingEvent);

                                    foreach (var channelIdToEvents in digitalChannelBitEvents)
                                    {
                                        // Sizes are set for all 16 bits, including bits with zero
                                        // events.
                                        rh.SetSize(eventID, channelIdToEvents.Key, channelIdToEvents.Value.Count);
                                    }
                                }
                            }

                            // Set for every digital buffer, even when the bit-event scan was
                            // skipped while listing files.
                            lorrevexInfo.HasTriggerEvents = true;

                            #endregion set digital stream
                        }
                        else if (bufferType == "filt")
                        {
                            #region set electrode filter stream

                            var selectedHwIDs = GetSelectedHwIDs(stream);
                            // The subtype of the first selected channel decides whether the filter
                            // runs on electrodes or on auxiliary inputs. Any other subtype leaves
                            // the buffer without settings.
                            var typeOfFilter = layout.GetMeaSubType((UInt16)selectedHwIDs[0]);
                            if (typeOfFilter == MeaSubTypeNet.MEA_LINEAR)
                            {
                                SampledDataStreamSettings streamSetting = new SampledDataStreamSettings(EnStreamType.EnElectrodeStream, EnStreamSpecificType.EnFiltered, "Filter Data", cascadedMeaLayout: true);
                                streamSetting.StreamID.Guid = LorrevexGuidManager.GetGuidForStream(EnStreamType.EnElectrodeStream, EnStreamSpecificType.EnFiltered, bufferId);
                                var infoInstrument = new InstrumentIdentifier(int.Parse(bufferId.Substring(bufferId.Length - 4, 4)));
                                streamSetting.StreamID.SetSourceInstrument(infoInstrument);
                                streamSetting.InfoStream = new InfoStreamAnalog();
                                streamNet[streamSetting.StreamID.Guid] = stream;

                                var indexOfSelectedMea = layout.GetMeaNumber((UInt16)selectedHwIDs[0]);

                                var electrodeHwIDs = new List<int>(layout.GetElectrodeChannelHWIDsForMea(indexOfSelectedMea));
                                streamSetting.ChannelStateMap = new ChannelStateMap();
                                streamSetting.ChannelStateMap.GenerateMapFromHwIDs(electrodeHwIDs, selectedHwIDs);
                                streamSetting.MeaLayout = oldMeaLayout;

                                streamSetting.PhysicalUnitInfoHandler = new PhysicalUnitInfoHandler();
                                streamSetting.PhysicalUnitInfoHandler.SetSampleRate((decimal)stream.GetSampleRate());
                                // Convert from UnitsPerAD to our scientific notation
                                var convFactor = stream.GetUnitsPerAD();
                                streamSetting.PhysicalUnitInfoHandler.SetConversionFactorLorrevex((decimal)(convFactor * 1e12));
                                streamSetting.PhysicalUnitInfoHandler.Unit = "V";
                                streamSetting.PhysicalUnitInfoHandler.Exponent = -12;
                                streamSetting.PhysicalUnitInfoHandler.AdcZero = (int)stream.GetADZero();
                                streamSetting.PhysicalUnitInfoHandler.NumberOfAdcBits = (int)stream.GetADBits();

                                SetStreamSettingsAnalogInfo(streamSetting, bufferId);
                                SetStreamRecordingHeaderAnalog(streamSetting, selectedHwIDs, rh);
                                streamSettingsPersistent.AllSettings.Add(streamSetting);

                                lorrevexInfo.FilterData = true;

                                if (!loadingFileList)
                                {
                                    var resultTupe = SetDataOeigin(selectedHwIDs, streamSetting, rh);
                                    if (!resultTupe.IsOK())
                                    {
                                        errorMessages += resultTupe.Message;
                                        errorMessages += "\n";
                                    }
                                }
                            }
                            else if (typeOfFilter == MeaSubTypeNet.MEA_AUXILIARY)
                            {
                                SampledDataStreamSettings streamSetting = new SampledDataStreamSettings(EnStreamType.EnAnalogInStream, EnStreamSpecificType.EnFiltered, "Filter Data", cascadedMeaLayout: true);
                                streamSetting.StreamID.Guid = LorrevexGuidManager.GetGuidForStream(EnStreamType.EnAnalogInStream, EnStreamSpecificType.EnFiltered, bufferId);
                                var infoInstrument = new InstrumentIdentifier(int.Parse(bufferId.Substring(bufferId.Length - 4, 4)));
                                streamSetting.StreamID.SetSourceInstrument(infoInstrument);
                                streamSetting.InfoStream = new InfoStreamAnalog();
                                streamNet[streamSetting.StreamID.Guid] = stream;

                                var analogHwIDs = new List<int>(layout.GetAnalogChannelHWIDs());

                                streamSetting.ChannelStateMap = new ChannelStateMap();
                                streamSetting.ChannelStateMap.GenerateMapFromHwIDs(analogHwIDs, selectedHwIDs);

                                var labels = new Dictionary<int, Tuple<bool, string>>();

                                for (var i1 = 0; i1 < analogHwIDs.Count; i1++)
                                {
                                    var label = new Tuple<bool, string>(true, "A" + (i1 + 1));
                                    labels.Add(analogHwIDs[i1], label);
                                }

                                streamSetting.MeaLayout = MeaLayout.GetAuxiliaryChannelsLinearLayout(labels);

                                streamSetting.PhysicalUnitInfoHandler = new PhysicalUnitInfoHandler();
                                streamSetting.PhysicalUnitInfoHandler.SetSampleRate((decimal)stream.GetSampleRate());
                                // Convert from UnitsPerAD to our scientific notation
                                var convFactor = stream.GetUnitsPerAD();
                                streamSetting.PhysicalUnitInfoHandler.SetConversionFactorLorrevex((decimal)(convFactor * 1e12));
                                streamSetting.PhysicalUnitInfoHandler.Unit = "V";
                                streamSetting.PhysicalUnitInfoHandler.Exponent = -12;
                                streamSetting.PhysicalUnitInfoHandler.AdcZero = (int)stream.GetADZero();
                                streamSetting.PhysicalUnitInfoHandler.NumberOfAdcBits = (int)stream.GetADBits();

                                SetStreamSettingsAnalogInfo(streamSetting, bufferId);
                                SetStreamRecordingHeaderAnalog(streamSetting, selectedHwIDs, rh);
                                streamSettingsPersistent.AllSettings.Add(streamSetting);

                                lorrevexInfo.FilterData = true;

                                if (!loadingFileList)
                                {
                                    var resultTupe = SetDataOeigin(selectedHwIDs, streamSetting, rh);
                                    if (!resultTupe.IsOK())
                                    {
                                        errorMessages += resultTupe.Message;
                                        errorMessages += "\n";
                                    }
                                }
                            }
                            #endregion set electrode filter stream
                        }
                        else if (bufferType == "spks")
                        {
                            #region set spike stream

                            // add spike buffer name to list
                            spikeBufferNames.Add(stream.GetName());
                            // One spike buffer yields two settings over one library stream: the
                            // cutout segments, and their timestamps under a Guid derived from the
                            // spike buffer ID. Both share the channel map and layout, so their
                            // entity IDs line up.
                            SampledDataStreamSettings streamSettingCutout = new SampledDataStreamSettings(EnStreamType.EnSegmentStream, EnStreamSpecificType.EnSegment, "Spike Data", cascadedMeaLayout: true);
                            streamSettingCutout.StreamID.Guid = LorrevexGuidManager.GetGuidForStream(EnStreamType.EnSegmentStream, EnStreamSpecificType.EnSegment, bufferId);
                            var infoInstrument = new InstrumentIdentifier(int.Parse(bufferId.Substring(bufferId.Length - 4, 4)));
                            streamSettingCutout.StreamID.SetSourceInstrument(infoInstrument);
                            streamSettingCutout.InfoStream = new InfoStreamSegment();
                            streamNet[streamSettingCutout.StreamID.Guid] = stream;

                            var streamSettingTimeStamp = new StreamSettings(EnStreamType.EnTimeStampStream, EnStreamSpecificType.EnTimeStamp, "Spike Timestamps", true);
                            streamSettingTimeStamp.StreamID.Guid = LorrevexGuidManager.GetGuidForStream(EnStreamType.EnTimeStampStream, EnStreamSpecificType.EnTimeStamp, LorrevexGuidManager.GetTimestampBufferIdFromSpikeBufferId(bufferId));
                            infoInstrument = new InstrumentIdentifier(int.Parse(bufferId.Substring(bufferId.Length - 4, 4)));
                            streamSettingTimeStamp.StreamID.SetSourceInstrument(infoInstrument);
                            streamSettingTimeStamp.InfoStream = new InfoStreamTimeStamp();
                            streamNet[streamSettingTimeStamp.StreamID.Guid] = stream;

                            var selectedHwIDs = GetSelectedHwIDs(stream);
                            var indexOfSelectedMea = layout.GetMeaNumber((UInt16)selectedHwIDs[0]);
                            var electrodeHwIDs = new List<int>(layout.GetElectrodeChannelHWIDsForMea(indexOfSelectedMea));
                            streamSettingCutout.ChannelStateMap = new ChannelStateMap();
                            streamSettingCutout.ChannelStateMap.GenerateMapFromHwIDs(electrodeHwIDs, selectedHwIDs);
                            streamSettingTimeStamp.ChannelStateMap = new ChannelStateMap();
                            streamSettingTimeStamp.ChannelStateMap.GenerateMapFromHwIDs(electrodeHwIDs, selectedHwIDs);

                            streamSettingCutout.MeaLayout = oldMeaLayout;
                            streamSettingTimeStamp.MeaLayout = oldMeaLayout;

                            streamSettingCutout.PhysicalUnitInfoHandler = new PhysicalUnitInfoHandler();
                            streamSettingCutout.PhysicalUnitInfoHandler.SetSampleRate((decimal)stream.GetSampleRate());
                            var convFactor = stream.GetUnitsPerAD();
                            streamSettingCutout.PhysicalUnitInfoHandler.SetConversionFactorLorrevex((decimal)(convFactor * 1e12));
                            streamSettingCutout.PhysicalUnitInfoHandler.Unit = "V";
                            streamSettingCutout.PhysicalUnitInfoHandler.Exponent = -12;
                            streamSettingCutout.PhysicalUnitInfoHandler.AdcZero = (int)stream.GetADZero();
                            streamSettingCutout.PhysicalUnitInfoHandler.NumberOfAdcBits = (int)stream.GetADBits();

                            // Fills the entities and the segment-ID-to-HWID map that the cutout
                            // count below needs. It also links the timestamp Guid to the cutout
                            // Guid for later timestamp reads.
                            SetStreamSettingsSpikeCutoutInfo(streamSettingCutout, streamSettingTimeStamp, bufferId);
                            SetStreamRecordingHeaderSegment(streamSettingCutout, rh);
                            SetStreamRecordingHeaderTimeStamp(streamSettingTimeStamp, rh);
                            streamSettingsPersistent.AllSettings.Add(streamSettingCutout);
                            streamSettingsPersistent.AllSettings.Add(streamSettingTimeStamp);

                            lorrevexInfo.SpikeCutoutData = true;

                            // Maps each buffer channel's ID to its HWID. Spike events report the
                            // buffer channel, and this map lets them be matched to the channel
                            // asked for. Add throws if the same cutout Guid comes up twice.
                            BufferIndexToHWID.Add(streamSettingCutout.StreamID.Guid, new Dictionary<int, int>());
                            for (short bufferIndex = 0; bufferIndex < stream.GetChannelCount(); bufferIndex++)
                            {
                                var channel = stream.GetChannel(bufferIndex);
                                var hwid = channel.GetHWID();
                                var spikeId = channel.GetID();
                                BufferIndexToHWID[streamSettingCutout.StreamID.Guid].Add(spikeId, hwid);
                            }

                            #endregion set spike stream

                            if (!loadingFileList)
                            {
                                #region calculate cutout number

                                // Counts cutouts per channel by resetting the cutout stream and
                                // reading every segment of that channel. Each channel costs one
                                // pass over the spike events, and the same count also sizes the
                                // timestamp stream.
                                foreach (var segmentIdToChannelId in mapSegmentIdToChannelId[streamSettingCutout.StreamID.Guid])
                                {
                                    SetReaderPosition(0, streamSettingCutout.StreamID.Guid, segmentIdToChannelId.Key);
                                    DataSegment<int> segment;
                                    long noOfCutouts = 0;
                                    // A null segment means the channel has no spike at all, giving
                                    // a count of 0. Otherwise the loop stops after the segment
                                    // flagged Last.
                                    do
                                    {
                                        segment = ReadNextSegment<int>(streamSettingCutout.StreamID.Guid, segmentIdToChannelId.Key, 0);
                                        if (segment != null)
                                        {
                                            noOfCutouts++;
                                        }
                                    }
                                    while (segment != null && !segment.Last);

                                    rh.SetSize(streamSettingCutout.StreamID.Guid, segmentIdToChannelId.Key, noOfCutouts);
                                    rh.SetSize(streamSettingTimeStamp.StreamID.Guid, segmentIdToChannelId.Key, noOfCutouts);
                                }

                                #endregion calculate cutout number
                            }
                        }
                        else if (bufferType == "trig")
                        {
                            #region set trigger stream

                            var selectedHwIDs = GetSelectedHwIDs(stream);
                            var typeOfEvent = layout.GetMeaSubType((UInt16)selectedHwIDs[0]);
                            var channelCount = stream.GetChannelCount();
                            // The first channel's decorated name is passed on so that channels
                            // named Automatic Trigger or Manual Trigger get those subtypes rather
                            // than one based on the MEA subtype.
                            var channel0 = stream.GetChannel(0).GetDecoratedName();
                            if (typeOfEvent == MeaSubTypeNet.MEA_LINEAR)
                            {
                                var streamSetting = new StreamSettings(EnStreamType.EnEventStream, EnStreamSpecificType.EnAnalogEvent, "Electrode Events", false);
                                streamSetting.StreamID.Guid = LorrevexGuidManager.GetGuidForStream(EnStreamType.EnEventStream, EnStreamSpecificType.EnAnalogEvent, bufferId);
                                var infoInstrument = new InstrumentIdentifier(int.Parse(bufferId.Substring(bufferId.Length - 4, 4)));
                                streamSetting.StreamID.SetSourceInstrument(infoInstrument);
                                streamSetting.InfoStream = new InfoStreamEvent();
                                streamNet[streamSetting.StreamID.Guid] = stream;

                                var indexOfSelectedMea = layout.GetMeaNumber((UInt16)selectedHwIDs[0]);
                                var electrodeHwIDs = new List<int>(layout.GetElectrodeChannelHWIDsForMea(indexOfSelectedMea));
                                streamSetting.ChannelStateMap = new ChannelStateMap();
                                streamSetting.ChannelStateMap.GenerateMapFromHwIDs(electrodeHwIDs, selectedHwIDs);

                                streamSetting.MeaLayout = oldMeaLayout;

                                SetStreamSettingsEventInfo(streamSetting, bufferId, typeOfEvent, channel0);
                                SetRecordingHeaderEvent(streamSetting, rh);
                                streamSettingsPersistent.AllSettings.Add(streamSetting);

                                if (!loadingFileList)
                                {
                                    // Counts each entity's events by reading them all through
                                    // ReadNextEvent.
                                    SetEventStreamLength(streamSetting, rh);
                                }
                            }
                            else if (typeOfEvent == MeaSubTypeNet.MEA_AUXILIARY)
                            {
                                var streamSetting = new StreamSettings(EnStreamType.EnEventStream, EnStreamSpecificType.EnAuxiliaryEvent, "Auxiliary Events", false);
                                streamSetting.StreamID.Guid = LorrevexGuidManager.GetGuidForStream(EnStreamType.EnEventStream, EnStreamSpecificType.EnAuxiliaryEvent, bufferId);
                                var infoInstrument = new InstrumentIdentifier(int.Parse(bufferId.Substring(bufferId.Length - 4, 4)));
                                streamSetting.StreamID.SetSourceInstrument(infoInstrument);
                                streamSetting.InfoStream = new InfoStreamEvent();
                                streamNet[streamSetting.StreamID.Guid] = stream;

                                var analogHwIDs = new List<int>(layout.GetAnalogChannelHWIDs());
                                streamSetting.ChannelStateMap = new ChannelStateMap();
                                streamSetting.ChannelStateMap.GenerateMapFromHwIDs(analogHwIDs, selectedHwIDs);

                                var labels = new Dictionary<int, Tuple<bool, string>>();
                                for (var i1 = 0; i1 < analogHwIDs.Count; i1++)
                                {
                                    var label = new Tuple<bool, string>(true, "A" + (i1 + 1));
                                    labels.Add(analogHwIDs[i1], label);
                                }
                                streamSetting.MeaLayout = MeaLayout.GetAuxiliaryChannelsLinearLayout(labels);

                                SetStreamSettingsEventInfo(streamSetting, bufferId, typeOfEvent, channel0);
                                SetRecordingHeaderEvent(streamSetting, rh);
                                streamSettingsPersistent.AllSettings.Add(streamSetting);

                                if(!loadingFileList)
                                {
                                    SetEventStreamLength(streamSetting, rh);
                                }
                            }
                            else if (typeOfEvent == MeaSubTypeNet.MEA_DIGITAL)
                            {
                                var streamSetting = new StreamSettings(EnStreamType.EnEventStream, EnStreamSpecificType.EnDigitalEvent, "Digital Events", false);
                                streamSetting.StreamID.Guid = LorrevexGuidManager.GetGuidForStream(EnStreamType.EnEventStream, EnStreamSpecificType.EnDigitalEvent, bufferId);
                                var infoInstrument = new InstrumentIdentifier(int.Parse(bufferId.Substring(bufferId.Length - 4, 4)));
                                streamSetting.StreamID.SetSourceInstrument(infoInstrument);
                                streamSetting.InfoStream = new InfoStreamEvent();
                                streamNet[streamSetting.StreamID.Guid] = stream;

                                var digitalHwIDs = new List<int>(layout.GetDigitalChannelHWIDs());
                                streamSetting.ChannelStateMap = new ChannelStateMap();
                                streamSetting.ChannelStateMap.GenerateMapFromHwIDs(digitalHwIDs, selectedHwIDs);
                                streamSetting.MeaLayout = MeaLayout.GetStandardValidLinearLayout(digitalHwIDs, "Digital", "Single", 8);

                                SetStreamSettingsEventInfo(streamSetting, bufferId, typeOfEvent, channel0);
                                SetRecordingHeaderEvent(streamSetting, rh);
                                streamSettingsPersistent.AllSettings.Add(streamSetting);

                                if (!loadingFileList)
                                {
                                    SetEventStreamLength(streamSetting, rh);
                                }
                            }

                            // Set for every trigger buffer, whichever subtype branch ran, or none.
                            lorrevexInfo.HasTriggerEvents = true;

                            #endregion set trigger stream
                        }
                    }
                }
                else
                {
                    // Without a known MEA name no buffer is read, and only this name is reported.
                    lorrevexInfo.MeaName = meaName;
                }

                lorrevexInfo.SpikeCutoutToolTip = string.Empty;
                // set spike input buffer names
                for (var i = 0; i < spikeBufferNames.Count; i++)
                {
                    // Joins the spike buffer names with line breaks: names X and Y give X, a line
                    // break, then Y. With no spike buffers the tooltip stays empty.
                    if (i == 0)
                    {
                        lorrevexInfo.SpikeCutoutToolTip += spikeBufferNames[i];
                    }
                    else
                    {
                        lorrevexInfo.SpikeCutoutToolTip = lorrevexInfo.SpikeCutoutToolTip + "\n" + spikeBufferNames[i];
                    }
                }

                // Assigned before the error check, so callers receive the gathered info even when
                // the open reports stream errors.
                lorrevexFileInfo = lorrevexInfo;

                // On stream errors FileHdr is not rebuilt, and the joined messages are returned
                // instead.
                if (errorMessages != string.Empty)
                {
                    return ResultTuple.CreateFailTuple(errorMessages);
                }

                FileHdr = new FileHeader();
                // Returns ok, or a fail tuple when no MEA layout was loaded. The header is filled
                // in both cases.
                return SetFileHeaderData(oldMeaLayout, recStartTime.GetLocalDateTime(), recStartTime.GetLocalDateTimeTicks(), lorrevexInfo.SwVersion);
            }
            else
            {
                Trace.TraceWarning("OpenLorrevexFile for {0} failed: {1}", filepath, fileOpenResult);
            }

            lorrevexFileInfo = null;
            return ResultTuple.CreateFailTuple("Failed to open lorrevex file.");
        }

        /// <summary>
        /// Counts the events of each event entity from the stream start and stores the count in the
        /// recording header. The trigger cursor walks every event of the stream without checking
        /// its channel, so each entity receives the total event count of the stream.
        /// </summary>
        private void SetEventStreamLength(StreamSettings streamSettingsEvent, RecordingHeader recHeader)
        {
            foreach (var eventIdChannelId in mapEventIdToChannelId[streamSettingsEvent.StreamID.Guid])
            {
                var readReaderPositionResult = SetReaderPosition(0, streamSettingsEvent.StreamID.Guid, eventIdChannelId.Key);
                DataEvent<int> @event;
                long noOfEvents = 0;
                do
                {
                    @event = ReadNextEvent<int>(streamSettingsEvent.StreamID.Guid, eventIdChannelId.Key, 0);
                    if (@event != null)
                    {
                        noOfEvents++;
                    }
                }
                while (@event != null && !@event.Last);

                recHeader.SetSize(streamSettingsEvent.StreamID.Guid, eventIdChannelId.Key, noOfEvents);
            }
        }

        /// <summary>
        /// Sizes a sampled stream by walking its chunks. Each chunk holds 16-bit samples
        /// interleaved over the selected channels, so its length per channel is bytes / 2 / channel
        /// count. For example, three chunks of 12800 bytes over 64 channels give 3 × 100 = 300,
        /// stored as the size of every selected channel. It fails when there is no first chunk and
        /// expects at least one selected channel.
        /// </summary>
        private ResultTuple SetDataOeigin(List<int> selectedHwIDs, SampledDataStreamSettings streamSetting, RecordingHeader recHeader)
        {
            long chunkDuration = 0;
            var chunk = streamNet[streamSetting.StreamID.Guid].GetFirstChunk();

            if (chunk.IsNull())
            {
                return ResultTuple.CreateFailTuple(string.Format("Could not read data chunk for stream {0}", streamSetting.StreamID.Name));
            }

            do
            {
                int bytes = chunk.GetSize();
                // The integer division runs per chunk, so a chunk whose size is not a whole number
                // of frames loses its remainder.
                chunkDuration += bytes / 2 / selectedHwIDs.Count;
                chunk = streamNet[streamSetting.StreamID.Guid].GetNextChunk(chunk);
            }
            while (!chunk.IsNull());

            foreach (var hwid in selectedHwIDs)
            {
                recHeader.SetSize(streamSetting.StreamID.Guid, hwid, chunkDuration);
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Fills FileHdr from the file and the stream settings. Only a missing layout makes the
        /// result fail.
        /// </summary>
        private ResultTuple SetFileHeaderData(MeaLayout meaLayout, DateTime recStart, long recStartTicks, string swVersion)
        {
            var result = ResultTuple.CreateOkTuple();
            FileHdr.CheckSum = -1;
            FileHdr.Comment = fileNet.GetComment();

            // Mode 0 gives the continous label and mode 1 gives triggered; any other value gives
            // unknown.
            int fileType = fileNet.GetRecordingMode();
            if (fileType == 0)
            {
                FileHdr.FileType = "continous";
            }
            else if (fileType == 1)
            {
                FileHdr.FileType = "triggered";
            }
            else
            {
                FileHdr.FileType = "unknown";
            }

            FileHdr.FileVersion = (int)fileNet.GetHeaderVersion();

            FileHdr.Guid = Guid.Empty;
            FileHdr.Magic = "MC_Rack";
            if (meaLayout != null)
            {
                FileHdr.MeaName = meaLayout.MeaName;

                // The MEA layout ID comes from the electrode layout in the stream settings if
                // there is one, then from the global layout, and is N/A when neither exists.
                if (streamSettingsPersistent.GetElectrodeMeaLayout() == null)
                {
                    var demoLayout = streamSettingsPersistent.GetGlobalMeaLayout();
                    if (demoLayout != null)
                    {
                        FileHdr.MeaLayout = demoLayout.MeaID;
                    }
                    else
                    {
                        FileHdr.MeaLayout = "N/A";
                    }
                }
                else
                {
                    FileHdr.MeaLayout = streamSettingsPersistent.GetElectrodeMeaLayout().MeaID;
                }
            }
            else
            {
                result = ResultTuple.CreateFailTuple("Could not find MEA layout");
            }

            FileHdr.ProgramName = "MC_Rack";
            FileHdr.ProgramVersion = swVersion;
            FileHdr.Date = recStart;
            FileHdr.DateTicks = recStartTicks;

            return result;
        }
        
        /// <summary>
        /// Translates MEA names found in the file into layout file names under configFilePath.
        /// Several file names can share one layout, and linear names pass through unchanged.
        /// Anything else becomes MEA_unknown, which disables stream setup in OpenLorrevexFile.
        /// </summary>
        private string ProcessMeaName(string fileNetMeaName)
        {
            switch (fileNetMeaName)
            {
                case "MEA 8x8 100/10":
                case "Mea60":
                    return "MEA_60MEA100_10";

                case "MEA 8x8 200/10":
                    return "MEA_60MEA200_10";

                case "MEA 8x8 200/30":
                    return "MEA_60MEA200_30";

                case "MEA 6x10 500/30":
                    return "MEA_60MEA500_30_iR";

                case "6-Well-MEA":
                    return "MEA_6Well_60MEA_200_30";

                case "MEA 6x10 500/10":
                    return "MEA_60MEA500_10_iR";

                case "EcoMEA 8x8 700/100":
                    return "MEA_60EcoMEA";

                case "pMEA 8x8 200/30":
                    return "MEA_60pMEA200_30_iR";

                case "pMEA 6x10 100/30":
                    return "MEA_60pMEA100_30_iR";

                case "4QMEA1000":
                    return "MEA_60-4QMEA1000";

                case "FlexMEA-36":
                    return "FlexMEA_36";

                case "FlexMEA72":
                    return "FlexMea72";

                case "HexaMEA 40/10":
                    return "MEA_60HexaMEA40_10";

                case "MEA120 200/30":
                    return "MEA_120MEA200_30_iR";

                case "256MEA 100/30":
                    return "MEA_256MEA100_30_iR";

                case "Linear64":
                    return "Linear64";

                case "Linear16":
                    return "Linear16";

                case "Linear32":
                case "W2100":
                    return "Linear32";

                case "Linear8":
                    return "Linear8";

                case "Linear4":
                    return "Linear4";

                case "Linear2":
                    return "Linear2";

                case "Linear60":
                    return "Linear60";
            }
            return "MEA_unknown";
        }

        /// <summary>
        /// Returns the settings built by the last OpenLorrevexFile, or null if no open has run.
        /// </summary>
        public void GetStreamSettings(out StreamSettingsPersistent ssp)
        {
            ssp = streamSettingsPersistent;
        }

        /// <summary>
        /// Lists the HWIDs of the stream's channels in buffer order. The read methods use a
        /// channel's index in this list as its offset within each interleaved sample frame.
        /// </summary>
        private static List<int> GetSelectedHwIDs(CMC_StreamNet streamNet)
        {
            var result = new List<int>();

            short channelCount = (short)streamNet.GetChannelCount();
            for (short i = 0; i < channelCount; ++i)
            {
                CMC_ChannelNet channel = streamNet.GetChannel(i);
                result.Add(channel.GetHWID());
            }
            return result;
        }

        /// <summary>
        /// For example, a folder cfg and the name Linear8 give cfg followed by Linear8.xml, joined
        /// with the platform's path separator.
        /// </summary>
        private static string GetXmlPath(string configFilePath, String meaName)
        {
            return Path.Combine(configFilePath, meaName + ".xml");
        }

        /// <summary>
        /// Builds the info stream of a sampled stream. The buffer ID becomes its label, the subtype
        /// follows the stream type, and one InfoChannel is added for each channel the
        /// ChannelStateMap marks Shown. ChannelStateMap, MeaLayout and the unit handler must be set
        /// first. A stream type other than the three listed leaves DataSubType as it was.
        /// </summary>
        private void SetStreamSettingsAnalogInfo(SampledDataStreamSettings steamSetting, String bufferId)
        {
            steamSetting.InfoStream.Label = bufferId;
            steamSetting.InfoStream.Stream = steamSetting.StreamID.Guid;
            steamSetting.InfoStream.SourceStream = Guid.Empty;
            steamSetting.InfoStream.StreamType = enStreamType.Analog;
            switch (steamSetting.StreamID.StreamType)
            {
                case EnStreamType.EnElectrodeStream:
                    ((InfoStreamAnalog)steamSetting.InfoStream).DataSubType = enAnalogSubType.Voltage;
                    break;

                case EnStreamType.EnAnalogInStream:
                    ((InfoStreamAnalog)steamSetting.InfoStream).DataSubType = enAnalogSubType.Auxiliary;
                    break;

                case EnStreamType.EnDigitalInStream:
                    ((InfoStreamAnalog)steamSetting.InfoStream).DataSubType = enAnalogSubType.Digital;
                    break;
            }
            ((InfoStreamAnalog)steamSetting.InfoStream).Entities.Clear();

            foreach (var channelIdWithState in steamSetting.ChannelStateMap.ChannelIDs)
            {
                if (channelIdWithState.Value == ChannelStateMap.EnChannelState.Shown)
                {
                    InfoChannel channelInfo = GetChannelInfo(steamSetting, channelIdWithState);
                    ((InfoStreamAnalog)steamSetting.InfoStream).Entities.Add(channelInfo);
                }
            }
        }

        /// <summary>
        /// Describes one channel from the stream's unit settings and layout. Tick is the sample
        /// period in whole microseconds, 1000000 / rate: 25000 Hz gives 40 and 30000 Hz gives 33.
        /// The conversion factor is truncated to a long, and the filter fields are placeholders.
        /// </summary>
        private static InfoChannel GetChannelInfo(SampledDataStreamSettings steamSetting, KeyValuePair<int, ChannelStateMap.EnChannelState> channelIdWithState)
        {
            var channelInfo = new InfoChannel();
            channelInfo.ID = channelIdWithState.Key;
            if (steamSetting.PhysicalUnitInfoHandler != null)
            {
                channelInfo.ConversionFactor = (long)steamSetting.PhysicalUnitInfoHandler.GetConversionFactor();
                channelInfo.ADCBits = steamSetting.PhysicalUnitInfoHandler.NumberOfAdcBits;
                channelInfo.ADZero = steamSetting.PhysicalUnitInfoHandler.AdcZero;
                channelInfo.ADZero = 0;// ADZero is already deducted
                channelInfo.Tick = (long)(1000000 / steamSetting.PhysicalUnitInfoHandler.GetSampleRate());
                channelInfo.Unit.Exponent = steamSetting.PhysicalUnitInfoHandler.Exponent;
                // Units other than V and unknown leave the unit type at its default.
                if (steamSetting.PhysicalUnitInfoHandler.Unit == "V")
                {
                    channelInfo.Unit.Type = enUnit.Volt;
                }
                else if (steamSetting.PhysicalUnitInfoHandler.Unit == "unknown")
                {
                    channelInfo.Unit.Type = enUnit.Unknown;
                }
            }
            else
            {
                channelInfo.ConversionFactor = 0;
                channelInfo.Tick = 0;
                channelInfo.Unit.Exponent = 0;
                channelInfo.Unit.Type = enUnit.Unknown;
                channelInfo.ADZero = 0;
                channelInfo.ADCBits = -1;
            }
            channelInfo.HighPassFilterCutOffFrequency = -1; // dummy
            channelInfo.HighPassFilterOrder = -1; // dummy
            channelInfo.HighPassFilterType = string.Empty;
            channelInfo.Label = string.Empty;
            channelInfo.GroupID = steamSetting.MeaLayout.GetArrayFromHardwareID(channelIdWithState.Key);

            // The layout looks up the electrode for this HWID within its array. A result of -1
            // means it has none, and the label stays empty.
            var electrodeIndexId = steamSetting.MeaLayout.GetElectrodeIDForArray(channelInfo.GroupID, channelIdWithState.Key);

            if (electrodeIndexId == -1)
            {
                channelInfo.Label = string.Empty;
            }
            else
            {
                var electrode = steamSetting.MeaLayout.GetElectrodeFromId(electrodeIndexId, 0);
                channelInfo.Label = electrode.Name;
            }
            channelInfo.LowPassFilterCutOffFrequency = -1;
            channelInfo.LowPassFilterOrder = -1;
            channelInfo.LowPassFilterType = string.Empty;
            channelInfo.RawDataType = enRawDataType.Int32; // dummy
            return channelInfo;
        }

        /// <summary>
        /// Builds the entities of a spike pair. Timestamp and cutout entities are both numbered 0,
        /// 1, ... over the Shown channels in the same map order, so timestamp ID n and segment ID n
        /// describe the same channel. mapSegmentIdToChannelId records that ID's HWID for the
        /// readers. Without a channel map or a layout, no entities are added and the segment map
        /// stays empty.
        /// </summary>
        private void SetStreamSettingsSpikeCutoutInfo(SampledDataStreamSettings streamSettingCutout, StreamSettings streamSettingTimeStamp, String bufferId)
        {
            var infoStreamSegment = ((InfoStreamSegment)streamSettingCutout.InfoStream).Entities;
            infoStreamSegment.Clear();

            streamSettingTimeStamp.InfoStream.Label = bufferId;
            streamSettingTimeStamp.InfoStream.Stream = streamSettingTimeStamp.StreamID.Guid;
            streamSettingTimeStamp.InfoStream.SourceStream = Guid.Empty;
            streamSettingTimeStamp.InfoStream.StreamType = enStreamType.TimeStamp;
            ((InfoStreamTimeStamp) streamSettingTimeStamp.InfoStream).DataSubType = enTimeStampSubType.Spike;

            streamSettingCutout.InfoStream.Label = bufferId;
            streamSettingCutout.InfoStream.Stream = streamSettingCutout.StreamID.Guid;
            streamSettingCutout.InfoStream.SourceStream = Guid.Empty;
            streamSettingCutout.InfoStream.StreamType = enStreamType.Segment;
            ((InfoStreamSegment)streamSettingCutout.InfoStream).DataSubType = enSegmentSubType.Spike;

            // Lets ReadNextTimeStamp, GetTimeStamps and SetReaderPosition redirect a timestamp
            // Guid to its cutout stream.
            mapTimestampStreamGuidToCutoutStreamGuid[streamSettingTimeStamp.InfoStream.Stream] = streamSettingCutout.InfoStream.Stream;
            // Add throws if this cutout Guid was registered earlier in the same open.
            mapSegmentIdToChannelId.Add(streamSettingCutout.InfoStream.Stream, new Dictionary<int, int>());
            if (streamSettingCutout.ChannelStateMap != null && streamSettingCutout.MeaLayout != null)
            {
                var count = 0;

                foreach (var channelIdWithState in streamSettingTimeStamp.ChannelStateMap.ChannelIDs)
                {
                    if (channelIdWithState.Value == ChannelStateMap.EnChannelState.Shown)
                    {
                        var spikeTimeStampInfo = new InfoTimeStamp();
                        spikeTimeStampInfo.ID = count;
                        spikeTimeStampInfo.GroupID = streamSettingTimeStamp.MeaLayout.GetArrayFromHardwareID(channelIdWithState.Key); 
                        var channelInfo = GetChannelInfo(streamSettingCutout, channelIdWithState);
                        spikeTimeStampInfo.SourceChannels[channelIdWithState.Key] = channelInfo;
                        spikeTimeStampInfo.Label = channelInfo.Label;
                        ((InfoStreamTimeStamp) streamSettingTimeStamp.InfoStream).Entities.Add(spikeTimeStampInfo);
                        count++;
                    }
                }

                count = 0;
                // The pre- and post-trigger lengths come from the library's spike info for the
                // whole buffer. Every channel gets the same values, truncated to whole numbers.
                var cmcInfoSpike = streamNet[streamSettingCutout.StreamID.Guid].GetInfoSpike();

                foreach (var channelIdWithState in streamSettingCutout.ChannelStateMap.ChannelIDs)
                {
                    if (channelIdWithState.Value == ChannelStateMap.EnChannelState.Shown)
                    {
                        var spikeCutoutInfo = new InfoSegment();
                        spikeCutoutInfo.PostInterval = (long)(cmcInfoSpike.GetPostTrigger_us());
                        spikeCutoutInfo.PreInterval = (long)(cmcInfoSpike.GetPreTrigger_us());
                        spikeCutoutInfo.ID = count;
                        spikeCutoutInfo.GroupID = streamSettingCutout.MeaLayout.GetArrayFromHardwareID(channelIdWithState.Key); 
                        spikeCutoutInfo.SegmentType = enSegmentType.Spike;
                        var channelInfo = GetChannelInfo(streamSettingCutout, channelIdWithState);
                        spikeCutoutInfo.Label = channelInfo.Label;
                        spikeCutoutInfo.SourceChannels[channelIdWithState.Key] = channelInfo;
                        ((InfoStreamSegment) streamSettingCutout.InfoStream).Entities.Add(spikeCutoutInfo);
                        mapSegmentIdToChannelId[streamSettingCutout.InfoStream.Stream].Add(count, channelIdWithState.Key);
                        count++;
                    }
                }
            }
        }

        /// <summary>
        /// Builds an event stream's info. The subtype comes from the first channel's name when it
        /// is Automatic Trigger or Manual Trigger; otherwise the MEA subtype decides, with digital
        /// giving DigitalBit and everything else TTL. Each Shown channel becomes an event numbered
        /// from 0, its source channel carries event0Name as its label, and mapEventIdToChannelId
        /// keeps the ID-to-HWID pairing.
        /// </summary>
        private void SetStreamSettingsEventInfo(StreamSettings steamSetting, String bufferId, MeaSubTypeNet eventType, String event0Name = "")
        {
            var infoStreamEvent = ((InfoStreamEvent)steamSetting.InfoStream).Entities;
            infoStreamEvent.Clear();
            steamSetting.InfoStream.Label = bufferId;
            steamSetting.InfoStream.Stream = steamSetting.StreamID.Guid;
            steamSetting.InfoStream.SourceStream = Guid.Empty;
            steamSetting.InfoStream.StreamType = enStreamType.Event;

            enEventSubType eventSubType; 

            if (event0Name == "Automatic Trigger")
            {
                eventSubType = enEventSubType.Automatic;
            }
            else if (event0Name == "Manual Trigger")
            {
                eventSubType = enEventSubType.Manual;
            }
            else
            {
                switch (eventType)
                {
                     case MeaSubTypeNet.MEA_LINEAR:
                        eventSubType = enEventSubType.TTL;
                        break;
     
                    case MeaSubTypeNet.MEA_AUXILIARY:
                        eventSubType = enEventSubType.TTL;
                        break;
     
                    case MeaSubTypeNet.MEA_DIGITAL:
                        eventSubType = enEventSubType.DigitalBit;
                        break;
     
                default:
                    eventSubType = enEventSubType.TTL;
                        break;
     
                }
            }
            ((InfoStreamEvent)steamSetting.InfoStream).DataSubType = eventSubType;

            // Add throws if this stream Guid was already registered in the same open.
            mapEventIdToChannelId.Add(steamSetting.InfoStream.Stream, new Dictionary<int, int>());
            if (steamSetting.ChannelStateMap != null)
            {
                if (steamSetting.MeaLayout != null)
                {
                    var count = 0;
                    foreach (var channelIdWithState in steamSetting.ChannelStateMap.ChannelIDs)
                    {
                        if (channelIdWithState.Value == ChannelStateMap.EnChannelState.Shown)
                        {
                            var infoEvent = new InfoEvent();
                            infoEvent.Label = string.Empty;
                            infoEvent.ID = count;
                            infoEvent.GroupID = steamSetting.MeaLayout.GetArrayFromHardwareID(channelIdWithState.Key);
                            var infoChannel = new InfoChannel();
                            infoChannel.ID = channelIdWithState.Key;
                            infoChannel.Label = event0Name;
                            infoEvent.SourceChannels[channelIdWithState.Key] = infoChannel;
                            ((InfoStreamEvent)steamSetting.InfoStream).Entities.Add(infoEvent);
                            mapEventIdToChannelId[steamSetting.InfoStream.Stream].Add(count, channelIdWithState.Key);
                            count++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Blank values for the single recording, ID 0. The time stamp and duration are overwritten
        /// once the file times are known.
        /// </summary>
        private void InitRecordingHeader(RecordingHeader recHeader)
        {
            recHeader.RecordingID = 0;
            recHeader.RecordingType = string.Empty;
            recHeader.TimeStamp = 0;
            recHeader.Duration = 0;
            recHeader.Label = string.Empty;
            recHeader.Comment = string.Empty;
        }

        /// <summary>
        /// Registers the event stream, then copies its entities by asking the entity collection for
        /// each array index from 0 up to the layout's array count. MeaLayout must be set.
        /// </summary>
        private void SetRecordingHeaderEvent(StreamSettings steamSetting, RecordingHeader recHeader)
        {
            var streamId = steamSetting.StreamID.Guid;
            var sourceStreamId = steamSetting.InfoStream.SourceStream;
            var dataSubtType = ((InfoStreamEvent)steamSetting.InfoStream).DataSubType;
            var label = steamSetting.InfoStream.Label;

            recHeader.AddEventStream(streamId, sourceStreamId, dataSubtType, label);
            var maxArray = steamSetting.MeaLayout.GetNumberOfArrays();
            for(var i = 0; i < maxArray; ++i )
            {
                foreach (var entity in ((InfoStreamEvent)steamSetting.InfoStream).Entities.GetItems(i))
                {
                    recHeader.AddEventStreamEntity(steamSetting.StreamID.Guid, entity);
                }
            }
        }

        /// <summary>
        /// Registers the sampled stream in the recording header with the subtype from
        /// GetAnalogSubType, then adds the info entity of each selected HWID that the map marks
        /// Shown. It must run after SetStreamSettingsAnalogInfo, because it looks up that method's
        /// entities by HWID.
        /// </summary>
        private void SetStreamRecordingHeaderAnalog(SampledDataStreamSettings steamSetting, List<int> selectedHwIDs, RecordingHeader recHeader)
        {
            var subType = GetAnalogSubType(steamSetting.StreamID.StreamType, steamSetting.StreamID.SpecificType);

            recHeader.AddAnalogStream(steamSetting.StreamID.Guid, steamSetting.InfoStream.SourceStream, subType, steamSetting.InfoStream.Label);

            foreach (var hwid in selectedHwIDs)
            {
                if (steamSetting.ChannelStateMap.ChannelIDs[hwid] != ChannelStateMap.EnChannelState.Shown)
                {
                    continue;
                }

                var hwidInfo = ((InfoStreamAnalog)steamSetting.InfoStream).Entities.GetItem(hwid);
                recHeader.AddAnalogStreamChannel(steamSetting.StreamID.Guid, hwidInfo);
            }
        }

        /// <summary>
        /// Follows the same pattern as SetRecordingHeaderEvent, for spike cutouts with subtype
        /// Spike.
        /// </summary>
        private void SetStreamRecordingHeaderSegment(StreamSettings steamSetting, RecordingHeader recHeader)
        {
            var streamId = steamSetting.StreamID.Guid;
            var sourceStreamId = steamSetting.InfoStream.SourceStream;
            var dataSubtType = enSegmentSubType.Spike;
            var label = steamSetting.InfoStream.Label;

            recHeader.AddSegmentStream(streamId, sourceStreamId, dataSubtType, label);
            var maxArray = steamSetting.MeaLayout.GetNumberOfArrays();
            for (var i = 0; i < maxArray; ++i)
            {
                foreach (var entity in ((InfoStreamSegment)steamSetting.InfoStream).Entities.GetItems(i))
                {
                    recHeader.AddSegmentStreamEntity(steamSetting.StreamID.Guid, entity);
                }
            }
        }

        /// <summary>
        /// Follows the same pattern, for spike timestamps with subtype Spike.
        /// </summary>
        private void SetStreamRecordingHeaderTimeStamp(StreamSettings steamSetting, RecordingHeader recHeader)
        {
            var streamId = steamSetting.StreamID.Guid;
            var sourceStreamId = steamSetting.InfoStream.SourceStream;
            var dataSubtType = enTimeStampSubType.Spike;
            var label = steamSetting.InfoStream.Label;

            recHeader.AddTimeStampStream(streamId, sourceStreamId, dataSubtType, label);
            var maxArray = steamSetting.MeaLayout.GetNumberOfArrays();
            for (var i = 0; i < maxArray; ++i)
            {
                foreach (var entity in ((InfoStreamTimeStamp)steamSetting.InfoStream).Entities.GetItems(i))
                {
                    recHeader.AddTimeStampStreamEntity(steamSetting.StreamID.Guid, entity);
                }
            }
        }

        /// <summary>
        /// Maps the specific type to the header subtype. Filtered streams take Voltage on
        /// electrodes and Auxiliary on analog inputs, and unlisted combinations fall back to
        /// Voltage.
        /// </summary>
        private enAnalogSubType GetAnalogSubType(EnStreamType streamType, EnStreamSpecificType streamSpecificType)
        {
            var analogSubtype = enAnalogSubType.Voltage;

            switch (streamSpecificType)
            {
                case EnStreamSpecificType.EnAnalog:
                    analogSubtype = enAnalogSubType.Voltage;
                    break;

                case EnStreamSpecificType.EnAnalogIn:
                    analogSubtype = enAnalogSubType.Auxiliary;
                    break;

                case EnStreamSpecificType.EnDigitalIn:
                    analogSubtype = enAnalogSubType.Digital;
                    break;

                case EnStreamSpecificType.EnFiltered:
                    if (streamType == EnStreamType.EnElectrodeStream)
                    {
                        analogSubtype = enAnalogSubType.Voltage;
                    }
                    else if (streamType == EnStreamType.EnAnalogInStream)
                    {
                        analogSubtype = enAnalogSubType.Auxiliary;
                    }
                    break;
            }

            return analogSubtype;
        }

        /// <summary>
        /// File access goes through OpenLorrevexFile instead; this interface member always throws,
        /// as do FileClose and GetFileInfo.
        /// </summary>
        public void FileOpen(string fileName)
        {
            throw new NotSupportedException();
        }

        public void FileClose()
        {
            throw new NotSupportedException();
        }

        public InfoFile GetFileInfo(string fileName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Resets the whole stream. The id -1 resets every bit pointer of the dig_evt1 stream.
        /// </summary>
        public bool SetReaderPosition(int recording, Guid stream)
        {
            return SetReaderPosition(recording, stream, -1);
        }

        /// <summary>
        /// Arms a stream for reading from its start. Only recording 0 exists; other recordings and
        /// unknown Guids throw ArgumentException. Sampled streams and dig_evt1 also get every
        /// channel's read flag set to true, so the first ReadNextAnalog sees a finished round and
        /// loads the first chunk. A timestamp Guid resets its cutout stream. For dig_evt1 the bit
        /// pointers go back to 0: all of them for id -1, otherwise bit id only.
        /// </summary>
        public bool SetReaderPosition(int recording, Guid stream, int id)
        {
            Guid eventID;
            var flagToGetTheBitBiffer = LorrevexGuidManager.lorrevexGuids.TryGetValue("dig_evt1", out eventID);

            if (recording != 0)
            {
                throw new ArgumentException();
            }

            // dig_evt1 is also registered as an event stream when bits were scanned. This branch
            // is tested first, so its reset covers both the bit pointers and the analog read
            // flags.
            if (RecordingHdr[0].AnalogStreams.ContainsKey(stream) || stream == eventID)
            {
                readFirstChunk[stream] = true;
                channelReaded[stream] = new Dictionary<int, bool>();

                var channelHardwareIds = new List<int>();
                if (stream == eventID)
                {
                    channelHardwareIds = Enumerable.Range(0, BitCountOfDigitalAnalogChannel).ToList();
                    if (id == -1)
                    {
                        foreach (var channelId in channelHardwareIds)
                        {
                            digitalChannelBitEventsCurrentPointer[channelId] = 0;
                        }
                    }
                    else
                    {
                        digitalChannelBitEventsCurrentPointer[id] = 0;
                    }

                }
                else
                {
                    channelHardwareIds = GetSelectedHwIDs(streamNet[stream]);
                }

                foreach (var channelId in channelHardwareIds)
                {
                    channelReaded[stream][channelId] = true;
                }
                return true;
            }
            else if (RecordingHdr[0].SegmentStreams.ContainsKey(stream))
            {
                readFirstChunk[stream] = true;
                return true;
            }
            else if (RecordingHdr[0].TimeStampStreams.ContainsKey(stream) && mapTimestampStreamGuidToCutoutStreamGuid.ContainsKey(stream))
            {
                readFirstChunk[mapTimestampStreamGuidToCutoutStreamGuid[stream]] = true;
                return true;
            }
            else if (RecordingHdr[0].EventStreams.ContainsKey(stream))
            {
                readFirstChunk[stream] = true;
                return true;
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Positioning by time is not offered; this overload and the other two time overloads
        /// always throw.
        /// </summary>
        public bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp)
        {
            throw new NotSupportedException();
        }

        public bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp, bool forward)
        {
            throw new NotSupportedException();
        }

        public bool SetReaderPosition(int recording, Guid stream, long timeStamp)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the next chunk of one channel of a sampled stream, as int only. Channels are
        /// read round by round. The first read of a round decodes the current chunk into
        /// arrMultiplexedData and moves the cursor on at once, and the other channels are cut from
        /// that cached copy. The Last flag is true once the cursor has moved past the final chunk,
        /// so every channel of the final chunk reports Last.
        /// </summary>
        public DataChunk<T> ReadNextAnalog<T>(Guid stream, int id, int typeSize) where T : struct
        {
            Guid eventID;
            var flagToGetTheBitBiffer = LorrevexGuidManager.lorrevexGuids.TryGetValue("dig_evt1", out eventID);

            if (RecordingHdr[0].AnalogStreams.ContainsKey(stream) || stream == eventID)
            {
                if (typeof(T) == typeof(int))
                {
                    var channelHardwareIds = new List<int>();

                    if (stream == eventID)
                    {
                        channelHardwareIds = Enumerable.Range(0, BitCountOfDigitalAnalogChannel).ToList();
                    }
                    else
                    {
                        channelHardwareIds = GetSelectedHwIDs(streamNet[stream]);
                    }

                    // SetReaderPosition must have armed the stream. A channel already read in this
                    // round may only be read again once the round is complete. Right after a reset
                    // every flag is true, so any channel may go first.
                    if (!channelHardwareIds.Contains(id) || (channelReaded[stream][id] && !AreAllChannelsRead(stream)))
                    {
                        throw new ArgumentException();
                    }

                    if (readFirstChunk[stream])
                    {
                        chunkNet[stream] = streamNet[stream].GetFirstChunk();
                        readFirstChunk[stream] = false;
                    }

                    // All flags true marks the start of a new round: the chunk under the cursor is
                    // decoded and its time noted relative to the file start.
                    if (AreAllChannelsRead(stream))
                    {
                        arrMultiplexedData[stream] = MultiplexedData(chunkNet[stream], streamNet[stream].GetADZero());
                        var timeStampTicksOhmTek = chunkNet[stream].GetTimeStampFrom().GetLocalDateTimeTicks();
                        timeStampTicks[stream] = timeStampTicksOhmTek - fileStartTimeStampTicks;
                    }

                    // For example, with selected HWIDs 12, 5 and 30 and id 5, the index is 1, and
                    // samples 1, 4, 7, ... of the decoded chunk are returned.
                    var channelIndex = channelHardwareIds.IndexOf(id);
                    var returnArray = DeMultiplexedAndOnlyReadyOneSignal(channelIndex, streamNet[stream].GetChannelCount(), arrMultiplexedData[stream]);

                    // Advancing straight after decoding makes the Last flag known now. The flags
                    // are cleared for the new round before this channel is marked as read.
                    if (AreAllChannelsRead(stream))
                    {
                        chunkNet[stream] = streamNet[stream].GetNextChunk(chunkNet[stream]);
                        channelReaded[stream] = new Dictionary<int, bool>();
                        foreach (var channelHardwareID in channelHardwareIds)
                        {
                            channelReaded[stream][channelHardwareID] = false;
                        }
                    }

                    channelReaded[stream][id] = true;

                    return new DataChunk<int>(id, timeStampTicks[stream] / 10L, chunkNet[stream].IsNull(), returnArray) as DataChunk<T>;
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Reads one channel chunk after chunk with no round tracking. Every call decodes the chunk
        /// under the cursor and moves the stream's shared cursor on, whichever channel is asked
        /// for. SetReaderPosition must have run on the stream first, because it creates the
        /// first-chunk flag. The dig_evt1 stream is not accepted here.
        /// </summary>
        public Branelor.DataStream.DataChunk<T> ReadNextAnalogForTheSameID<T>(Guid stream, int id, int typeSize) where T : struct
        {
            if (RecordingHdr[0].AnalogStreams.ContainsKey(stream))
            {
                if (typeof(T) == typeof(int))
                {
                    var channelHardwareIds = GetSelectedHwIDs(streamNet[stream]);

                    if (!channelHardwareIds.Contains(id))
                    {
                        throw new ArgumentException();
                    }

                    if (readFirstChunk[stream])
                    {
                        chunkNet[stream] = streamNet[stream].GetFirstChunk();
                        readFirstChunk[stream] = false;
                    }

                    arrMultiplexedData[stream] = MultiplexedData(chunkNet[stream], streamNet[stream].GetADZero());
                    var timeStampTicksOhmTek = chunkNet[stream].GetTimeStampFrom().GetLocalDateTimeTicks();
                    timeStampTicks[stream] = timeStampTicksOhmTek - fileStartTimeStampTicks;

                    var channelIndex = channelHardwareIds.IndexOf(id);
                    var returnArray = DeMultiplexedAndOnlyReadyOneSignal(channelIndex, streamNet[stream].GetChannelCount(), arrMultiplexedData[stream]);

                    chunkNet[stream] = streamNet[stream].GetNextChunk(chunkNet[stream]);

                    return new DataChunk<int>(id, timeStampTicks[stream] / 10L, chunkNet[stream].IsNull(), returnArray) as DataChunk<T>;
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Turns a chunk's raw data into signed sample values. Each 16-bit word is read as unsigned
        /// before ADZero is subtracted: the word 0x8010 is 32784, which with ADZero 32768 gives 16,
        /// and the word 0 gives -32768. Only size / 2 entries are converted, one per 16-bit sample.
        /// </summary>
        private int[] MultiplexedData(CMC_ChunkNet localChunkNet, int adZero)
        {
            var chunkSize = localChunkNet.GetSize();
            var buf = new short[chunkSize];
            localChunkNet.ReadData(buf);
            var sampleCount = chunkSize / 2;
            var intArrayOfMultiplexedData = new int[sampleCount];
            for (var index = 0; index < sampleCount; index++)
            {
                intArrayOfMultiplexedData[index] = (ushort)buf[index] - adZero;
            }
            return intArrayOfMultiplexedData;
        }

        /// <summary>
        /// Picks one channel out of interleaved frames: entries startIndex, startIndex + n,
        /// startIndex + 2n, ... for n channels. With 4 channels, 12 samples and startIndex 1, it
        /// returns entries 1, 5 and 9. The integer division drops any trailing partial frame.
        /// </summary>
        private int[] DeMultiplexedAndOnlyReadyOneSignal(int startIndex, int numberOfChannels, int[] intArrayOfMultiplexedData)
        {
            var returnArray = new int[intArrayOfMultiplexedData.Count() / numberOfChannels];

            for (var index = 0; index < intArrayOfMultiplexedData.Count() / numberOfChannels; index++)
            {
                returnArray[index] = intArrayOfMultiplexedData[startIndex + (index * numberOfChannels)];
            }
            return returnArray;
        }

        /// <summary>
        /// True when no channel of the stream is still waiting to be read in the current round, and
        /// also when the stream has no channels.
        /// </summary>
        private bool AreAllChannelsRead(Guid stream)
        {
            var channelHardwaresIds = channelReaded[stream].Keys.ToList();
            foreach (var id in channelHardwaresIds)
            {
                if (channelReaded[stream][id] == false)
                {
                    return false;
                }
            }
            return true;
        }

        public List<DataSegment<T>> ReadSegments<T>(Guid stream, int segmentID, int typeSize, int numberOfSegments, bool forward) where T : struct
        {
            throw new NotSupportedException();
        }

        public DataAverage<T> ReadNextAverage<T>(Guid stream, int averageID, int typeSize) where T : struct
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns up to 10 spike times of one channel per call, read from the cutout stream's
        /// segments, together with the first and last time of the batch. A batch returns early when
        /// its segment is flagged Last. If the cutout cursor runs out without a Last flag, the
        /// collected times come back with -1 as first and last and with the Last flag set; that is
        /// an empty array when nothing was left.
        /// </summary>
        public DataTimeStamp ReadNextTimeStamp(Guid stream, int timeStampID)
        {
            if (mapTimestampStreamGuidToCutoutStreamGuid.ContainsKey(stream))
            {
                List<long> timeStamps = new List<long>();
                DataSegment<int> segment;
                do
                {
                    segment = ReadNextSegment<int>(mapTimestampStreamGuidToCutoutStreamGuid[stream], timeStampID, 0);
                    if (segment != null)
                    {
                        timeStamps.Add(segment.TimeStamp);
                        if (timeStamps.Count == 10 || segment.Last)
                        {
                            var finalTimeStamps = GetTimeStamps(timeStamps);
                            return new DataTimeStamp(timeStampID, timeStamps[0], timeStamps[timeStamps.Count-1], segment.Last, finalTimeStamps);
                        }
                    }
                }
                while (segment != null && !segment.Last);

                var lastTimeStamps = GetTimeStamps(timeStamps);
                return new DataTimeStamp(timeStampID, -1L, -1L, true, lastTimeStamps);
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Wraps each time in a TimeStamp with ID 0 and keeps the list order.
        /// </summary>
        private static TimeStamp[] GetTimeStamps(List<long> timeStamps)
        {
            var ids = new List<int>();
            ids.AddRange(Enumerable.Range(0, timeStamps.Count).Select(id => 0));
            return timeStamps.Zip(ids, (timeStamp, id) => new TimeStamp(timeStamp, id)).ToArray();
        }

        /// <summary>
        /// Returns the next spike cutout of one channel, as int only, with its time relative to the
        /// file start. The cursor stays one spike ahead: after a read it moves to the channel's
        /// next spike. If none is left, the segment is flagged Last and the cursor is replaced by
        /// an empty object, so the following call returns null. A channel with no spikes returns
        /// null at once.
        /// </summary>
        public DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int typeSize) where T : struct
        {
            if (RecordingHdr[0].SegmentStreams.ContainsKey(stream))
            {
                if (typeof(T) == typeof(int))
                {
                    // The segment ID is the entity number from SetStreamSettingsSpikeCutoutInfo.
                    // An ID with no mapped channel throws KeyNotFoundException.
                    var channelHardwareId = mapSegmentIdToChannelId[stream][segmentID];
                    if (readFirstChunk[stream])
                    {
                        GetFirstChunk(stream, channelHardwareId);
                        readFirstChunk[stream] = false;
                    }
                    if (evtSpikeNet[stream].IsNull())
                    {
                        return null;
                    }

                    var spikeDataSetCount = evtSpikeNet[stream].GetCount();
                    // GetCount gives the cutout's number of samples, and ADZero is subtracted from
                    // each one as in MultiplexedData.
                    var buf = new short[spikeDataSetCount];
                    evtSpikeNet[stream].GetADDataArray(buf);
                    var spikeCutoutData = new int[spikeDataSetCount];
                    for (var ind1 = 0; ind1 < spikeDataSetCount; ind1++)
                    {
                        spikeCutoutData[ind1] = (ushort)buf[ind1] - streamNet[stream].GetADZero();
                    }

                    var cMcTimeStampNet = evtSpikeNet[stream].GetTimeStamp();
                    var timeStampSpike = cMcTimeStampNet.GetLocalDateTimeTicks() - fileStartTimeStampTicks;
                    cMcTimeStampNet.Dispose();

                    // Moving ahead now decides the Last flag of this segment.
                    var isLast = !GetNextFirstBufferChannel(stream, channelHardwareId);
                    var returnArray = new Dictionary<int, int[]>();
                    returnArray.Add(channelHardwareId, spikeCutoutData);

                    // The time is divided by 10 like every other time this class returns.
                    return new DataSegment<int>(segmentID, timeStampSpike / 10L, isLast, returnArray, 0) as DataSegment<T>;
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Puts the spike cursor on the stream's first spike of the given channel and skips spikes
        /// of other channels. If no such spike exists, an empty event object is stored instead.
        /// </summary>
        private void GetFirstChunk(Guid stream, int channelHardwareId)
        {
            evtSpikeNet[stream] = (CMC_EvtSpikeNet)streamNet[stream].GetFirstEvent();
            if (evtSpikeNet[stream].IsNull()) return;
            while (BufferIndexToHWID[stream][evtSpikeNet[stream].GetChannel()] != channelHardwareId)
            {
                if (!evtSpikeNet[stream].Next())
                {
                    evtSpikeNet[stream] = new CMC_EvtSpikeNet();
                    return;
                }
            }
        }

        /// <summary>
        /// Moves the spike cursor to the channel's next spike. It returns false, after storing an
        /// empty event object, when the stream has no further spike for that channel.
        /// </summary>
        private bool GetNextFirstBufferChannel(Guid stream, int channelHardwareId)
        {
            while (evtSpikeNet[stream].Next())
            {
                if (BufferIndexToHWID[stream][evtSpikeNet[stream].GetChannel()] == channelHardwareId)
                {
                    return true;
                }
            }
            evtSpikeNet[stream] = new CMC_EvtSpikeNet();
            return false;
        }

        /// <summary>
        /// Reads every event of one event ID from the start: it resets the position, then reads
        /// until null or until the event flagged Last. On the dig_evt1 stream this returns that
        /// bit's precomputed level changes.
        /// </summary>
        public List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int eventID) where T : struct
        {
            SetReaderPosition(recording, stream, eventID);
            var list = new List<DataEvent<T>>();
            DataEvent<T> readEvent;
            do
            {
                readEvent = ReadNextEvent<T>(stream, eventID, 4);
                if (readEvent != null)
                {
                    list.Add(readEvent);
                }
            } while (readEvent != null && !readEvent.Last);

            return list;
        }

        /// <summary>
        /// Loads the stream's first trigger event, with no filtering by channel.
        /// </summary>
        private void GetFirstEvent(Guid stream, int channelHardwareId)
        {
            evtTriggerNet[stream] = (CMC_EvtTriggerNet)streamNet[stream].GetFirstEvent();
        }

        /// <summary>
        /// Steps to the stream's next trigger event, whatever its channel, and returns false at the
        /// end.
        /// </summary>
        private bool GetNextBufferChannel(Guid stream, int channelHardwareId)
        {
            return evtTriggerNet[stream].Next();
        }

        /// <summary>
        /// Builds one event per bit that differs between two consecutive samples. XOR marks the
        /// changed bits, and the new sample gives each bit's level, 1 high or 0 low. The time is
        /// the chunk time plus sampleIndex times the step passed as samplingRate, which the caller
        /// fills with the sample period. For example, previous 0b0101 and new 0b0110 give bit 0 at
        /// level 0 and bit 1 at level 1.
        /// </summary>
        private static List<DataEvent<int>> MakeEventListForOneSampleIndex(long timeStampTicks, int sampleIndex, int samplingRate, int prevSignals, int signals)
        {
            var resultList = new List<DataEvent<int>>();
            var tsPerSample = timeStampTicks + sampleIndex * samplingRate;

            var oneOrZero = prevSignals ^ signals;

            for (var bit = 0; bit < BitCountOfDigitalAnalogChannel; bit++)
            {
                var isChanged = oneOrZero & (1 << bit);
                if (isChanged != 0)
                {
                    var isHigh = ((signals & (1 << bit)) == 0) ? 0 : 1;
                    resultList.Add(new DataEvent<int>(bit, tsPerSample, 0, false, new[] { isHigh }));
                }
            }
            return resultList;
        }

        /// <summary>
        /// Scans the whole digital stream once and collects level changes per bit 0..15. It reads
        /// the first channel's HWID chunk by chunk through ReadNextAnalog, so repeated reads of
        /// that one id depend on it being the stream's only selected channel. The first sample sets
        /// the starting level, so the state at the start produces no event. The last sample of each
        /// chunk is compared with the first sample of the next.
        /// </summary>
        private Dictionary<int, List<DataEvent<int>>> GetEventsPerEventId(Guid stream, int typeSize)
        {
            var result = new Dictionary<int, List<DataEvent<int>>>();
            foreach (var eventId in Enumerable.Range(0, BitCountOfDigitalAnalogChannel))
            {
                result[eventId] = new List<DataEvent<int>>();
            }

            SetReaderPosition(0, stream);
            DataChunk<int> chunk = null;
            var channelCountLocal = streamNet[stream].GetChannelCount();
            // Sample period in whole microseconds, for example 100 at 10000 Hz. Despite its name,
            // this is the per-sample time step.
            var samplingRate = System.Convert.ToInt32(1000000 / streamNet[stream].GetSampleRate());
            var channelHardwareId = streamNet[stream].GetChannel(0).GetHWID();

            var tmp = 0;
            var first = true;
            do
            {
                chunk = ReadNextAnalog<int>(stream, channelHardwareId, typeSize);
                if (chunk == null)
                {
                    break;
                }

                if (first)
                {
                    tmp = chunk.Data[0];
                    first = false;
                }

                // Compares across the chunk boundary. tmp holds the previous chunk's last sample,
                // or on the very first chunk its own first sample, which never differs.
                if (chunk.Data[0] != tmp)
                {
                    var eventsList = MakeEventListForOneSampleIndex(chunk.TimeStamp, 0, samplingRate, tmp, chunk.Data[0]);
                    foreach (var dataEvent in eventsList)
                    {
                        result[dataEvent.EventID].Add(dataEvent);
                    }
                }

                for (var sampleIndex = 1; sampleIndex < chunk.Data.Length; sampleIndex++)
                {
                    if (chunk.Data[sampleIndex] != chunk.Data[sampleIndex - 1])
                    {
                        var eventsList = MakeEventListForOneSampleIndex(chunk.TimeStamp, sampleIndex, samplingRate, chunk.Data[sampleIndex - 1], chunk.Data[sampleIndex]);
                        foreach (var dataEvent in eventsList)
                        {
                            result[dataEvent.EventID].Add(dataEvent);
                        }
                    }
                }

                tmp = chunk.Data[chunk.Data.Length - 1];
            }
            while (!chunk.Last);

            // Marks the end of each non-empty bit list by swapping in a copy of its final event
            // with the Last flag set, because readers stop on that flag.
            foreach (var eventIdWithEvents in result)
            {
                var countOfEvent = eventIdWithEvents.Value.Count;
                if (eventIdWithEvents.Value.Count > 0)
                {
                    var lastEvent = eventIdWithEvents.Value[countOfEvent - 1];
                    eventIdWithEvents.Value.RemoveAt(countOfEvent - 1);
                    eventIdWithEvents.Value.Add(new DataEvent<int>(lastEvent.EventID, lastEvent.TimeStamp, lastEvent.Duration, true, lastEvent.Info));
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the next event of one ID. For dig_evt1 the eventID is used directly as the bit
        /// number 0..15, and events come from the lists built at open time, with null once a bit's
        /// list is used up. For hardware event streams the trigger cursor moves one event on, and
        /// the event is flagged Last when no event follows.
        /// </summary>
        public DataEvent<T> ReadNextEvent<T>(Guid stream, int eventID, int typeSize) where T : struct
        {
            Guid eventSpecialDigitalChannelBitBuffer;
            var flagToGetTheBitBiffer = LorrevexGuidManager.lorrevexGuids.TryGetValue("dig_evt1", out eventSpecialDigitalChannelBitBuffer);

            Guid digitalBufferId;
            var flagToGetTheDigitalBuffer = LorrevexGuidManager.lorrevexGuids.TryGetValue("digi0001", out digitalBufferId);

            if (stream == eventSpecialDigitalChannelBitBuffer)
            {
                // A bit outside 0..15, or lists never built because no digital buffer was scanned,
                // throws KeyNotFoundException.
                if (digitalChannelBitEvents[eventID].Count <= digitalChannelBitEventsCurrentPointer[eventID])
                {
                    return null;
                }
                var item = digitalChannelBitEvents[eventID][digitalChannelBitEventsCurrentPointer[eventID]];
                digitalChannelBitEventsCurrentPointer[eventID]++;
                return item as DataEvent<T>;
            }
            else if (RecordingHdr[0].EventStreams.ContainsKey(stream))
            {
                if (typeof(T) == typeof(int))
                {
                    var channelHardwareId = mapEventIdToChannelId[stream][eventID];
                    if (readFirstChunk[stream])
                    {
                        GetFirstEvent(stream, channelHardwareId);
                        readFirstChunk[stream] = false;
                    }
                    if (evtTriggerNet[stream].IsNull())
                    {
                        return null;
                    }

                    var timeStampNet = evtTriggerNet[stream].GetTimeStamp();
                    var trial = evtTriggerNet[stream].GetTrialNumber();
                    var stim = evtTriggerNet[stream].GetStimulusNumber();
                    var hasEventTimeData = evtTriggerNet[stream].HasEventTimeData();
                    // Times are relative to the file start and divided by 10 on return, as for
                    // samples and spikes.
                    var timeStamp = timeStampNet.GetLocalDateTimeTicks() - fileStartTimeStampTicks;
                    var isLast = !GetNextBufferChannel(stream, channelHardwareId);
                    int[] info = null;
                    // Info is [1, trial, stimulus] when the event carries time data, and null
                    // otherwise.
                    if (hasEventTimeData)
                    {
                        info = new int[3];
                        info[0] = 1;
                        info[1] = trial;
                        info[2] = stim;
                    }

                    return new DataEvent<int>(eventID, timeStamp / 10L, 0, isLast, info) as DataEvent<T>;
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Returns every spike time of one channel from the start of its cutout stream, as
        /// TimeStamp entries with ID 0. The array is empty when the channel has no spikes.
        /// </summary>
        public TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID)
        {
            if (mapTimestampStreamGuidToCutoutStreamGuid.ContainsKey(stream))
            {
                SetReaderPosition(recording, mapTimestampStreamGuidToCutoutStreamGuid[stream]);
                var timeStamps = new List<long>();
                DataSegment<int> segment;
                while ((segment = ReadNextSegment<int>(mapTimestampStreamGuidToCutoutStreamGuid[stream], timeStampID, 0)) != null)
                {
                    timeStamps.Add(segment.TimeStamp);

                    if (segment.Last)
                    {
                        return GetTimeStamps(timeStamps);
                    }
                }
                return GetTimeStamps(timeStamps);
            }
            throw new ArgumentException();
        }

        public TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID, long from, long to)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns all samples of one channel from the first chunk to the last, under key 0, as int
        /// only. It uses the stream's shared chunk cursor and leaves it at the end, so
        /// round-by-round reading needs SetReaderPosition again afterwards.
        /// </summary>
        public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID) where T : struct
        {
            if (RecordingHdr[0].AnalogStreams.ContainsKey(stream))
            {
                if (typeof(T) == typeof(int))
                {
                    var channelHardwareIds = GetSelectedHwIDs(streamNet[stream]);
                    if (channelHardwareIds.Contains(channelID))
                    {
                        var data = new List<T>();
                        chunkNet[stream] = streamNet[stream].GetFirstChunk();
                        do
                        {
                            arrMultiplexedData[stream] = MultiplexedData(chunkNet[stream], streamNet[stream].GetADZero());
                            var channelIndex = channelHardwareIds.IndexOf(channelID);
                            for (var index = 0; index < arrMultiplexedData[stream].Count() / streamNet[stream].GetChannelCount(); index++)
                            {
                                var tmp = (T)System.Convert.ChangeType(arrMultiplexedData[stream][channelIndex + (index * streamNet[stream].GetChannelCount())], typeof(T));
                                data.Add(tmp);
                            }
                            chunkNet[stream] = streamNet[stream].GetNextChunk(chunkNet[stream]);
                        }
                        while (!chunkNet[stream].IsNull());

                        return new Dictionary<long, T[]>
                        {
                            { 0, data.ToArray() }
                        };
                    }
                    else
                    {
                        throw new ArgumentException();
                    }
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Returns one channel's samples from time from up to, but not including, to, keyed by the
        /// time of the first returned sample. from and to are scaled by 1000 to match a running
        /// time that starts at 0 at the first chunk and grows by 1000000000 / rate per sample; the
        /// chunks' own time stamps are not used. The read stops early at the end of the data, and a
        /// range starting past the data throws ArgumentException.
        /// </summary>
        public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID, long from, long to) where T : struct
        {
            if (from >= to)
            {
                throw new ArgumentException();
            }

            if (RecordingHdr[0].AnalogStreams.ContainsKey(stream))
            {
                if (typeof(T) == typeof(int))
                {
                    var channelHardwareIds = GetSelectedHwIDs(streamNet[stream]);
                    if (channelHardwareIds.Contains(channelID))
                    {
                        long ts = -1;
                        var data = new List<T>();

                        var timeStamp = 0L;
                        chunkNet[stream] = streamNet[stream].GetFirstChunk();
                        do
                        {
                            var chunkSize = chunkNet[stream].GetSize();
                            // lÁnge des smaples aus der cMC_ChunkNet
                            chunkSize /= 2;

                            // Auswahl der richtigen Samples
                            if (from * 1000L >= timeStamp && from * 1000L < (timeStamp + ((1000000000 / streamNet[stream].GetSampleRate()) * (chunkSize / streamNet[stream].GetChannelCount()))))
                            {
                                // Reached when this chunk's span holds from. For example, 10000 Hz
                                // and chunks of 2000 bytes over 10 channels give 100 samples per
                                // channel at 100000 per sample, a span of 10000000 per chunk. A
                                // from of 15000 scales to 15000000, which falls in the second
                                // chunk at sample 50.
                                var arrayToReadFrom = MultiplexedData(chunkNet[stream], streamNet[stream].GetADZero());
                                var channelIndex = channelHardwareIds.IndexOf(channelID);
                                var deMultiplexedData = DeMultiplexedAndOnlyReadyOneSignal(channelIndex, streamNet[stream].GetChannelCount(), arrayToReadFrom);
                                var phaseLength = timeStamp;
                                int indexSample;
                                // Steps forward to the first sample at or after from.
                                for (indexSample = 0; indexSample < deMultiplexedData.Length; indexSample++)
                                {
                                    if (from * 1000L <= phaseLength)
                                    {
                                        break;
                                    }

                                    phaseLength += 1000000000 / streamNet[stream].GetSampleRate();
                                }

                                // Collects until the running time reaches to × 1000 or the chunks
                                // run out. ts keeps the time of the first sample taken, in the
                                // same scaled units.
                                while (phaseLength < to * 1000L && !chunkNet[stream].IsNull())
                                {
                                    if (indexSample < deMultiplexedData.Length)
                                    {
                                        var tmp = (T)System.Convert.ChangeType(deMultiplexedData[indexSample], typeof(T));
                                        data.Add(tmp);
                                        if (ts == -1)
                                        {
                                            ts = phaseLength;
                                        }

                                        phaseLength += 1000000000 / streamNet[stream].GetSampleRate();
                                        indexSample++;
                                    }
                                    else
                                    {
                                        // Moves to the next chunk and restarts at its sample 0.
                                        // When no chunk is left, the loop ends with the samples
                                        // already collected.
                                        chunkNet[stream] = streamNet[stream].GetNextChunk(chunkNet[stream]);
                                        if (!chunkNet[stream].IsNull())
                                        {
                                            arrayToReadFrom = MultiplexedData(chunkNet[stream], streamNet[stream].GetADZero());
                                            deMultiplexedData = DeMultiplexedAndOnlyReadyOneSignal(channelIndex, streamNet[stream].GetChannelCount(), arrayToReadFrom);
                                            indexSample = 0;
                                        }
                                    }
                                }

                                return new Dictionary<long, T[]>
                                {
                                    { ts, data.ToArray() }
                                };
                            }

                            // Skips a whole chunk: its span is the per-sample step times the
                            // number of samples per channel.
                            timeStamp += ((1000000000 / streamNet[stream].GetSampleRate()) * (chunkSize / streamNet[stream].GetChannelCount()));
                            chunkNet[stream] = streamNet[stream].GetNextChunk(chunkNet[stream]);
                        }
                        while (!chunkNet[stream].IsNull());

                        // No chunk covered from.
                        throw new ArgumentException();
                    }
                    else
                    {
                        throw new ArgumentException();
                    }
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Frame data is not offered by this reader; every frame member, ReadNextFrame included,
        /// always throws.
        /// </summary>
        public RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID) where T : struct
        {
            throw new NotSupportedException();
        }

        public RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID, long from, long to) where T : struct
        {
            throw new NotSupportedException();
        }

        public Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex) where T : struct
        {
            throw new NotSupportedException();
        }

        public Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex, long from, long to) where T : struct
        {
            throw new NotSupportedException();
        }

        public DataChunk<T> ReadNextFrame<T>(Guid stream, int id, int typeSize) where T : struct
        {
            throw new NotSupportedException();
        }
    }
}
