/*
 * Writes a recording file as fixed-width text fields and raw binary payloads: a file header, then
 * for each recording a header with its stream and entity descriptions, the data chunks, and a
 * trailer of entity sizes and per-entity indexes. A header field whose value is known only later
 * is first written as a -1 placeholder. Its position is kept, and once the value is known the
 * field is overwritten in place and the stream seeks back to the end. Data chunks form two linked
 * lists, one across all entities and one per entity. The expected order is Open, WriteFileHdr,
 * then per recording WriteRecordingHdr, any data writes and FinishRecording, and finally Close.
 * Every public write method takes one shared lock, because each back-patch moves the shared stream
 * position.
 */
using Branelor.DataStream;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// Uses Magic, fieldCommentSize and eol from DataIO for the file identifier, the width of
    /// comment fields and the line terminator of every field.
    /// </summary>
    public class Writer : DataIO, IWriter
    {
        #region private-vars

        /// <summary>
        /// Serializes the write methods, so a seek back to patch a placeholder never interleaves
        /// with another call appending at the end of the stream.
        /// </summary>
        private readonly object writeLock = new object();

        /// <summary>
        /// Position of the FPosFirstRecordingHdr placeholder in the file header; set by
        /// WriteFileHdr and overwritten by the first WriteRecordingHdr of the file.
        /// </summary>
        private long hdrFPosFirstRecordingHdr = -1;

        /// <summary>
        /// Position of the FPosNext field that the next chunk of any entity must patch: first the
        /// one in the recording header, then the one in the latest chunk header.
        /// </summary>
        private long hdrFPosNextSegmentHdr = -1;

        /// <summary>
        /// position of duration in recording header;
        /// </summary>
        private long hdrFPosDuration = -1;

        /// <summary>
        /// position of EntitySize header
        /// </summary>
        private long fPosEntitySizes = -1;

        /// <summary>
        /// position of EntitySize header
        /// </summary>
        private long hdrFPosEntitySizes = -1;

        /// <summary>
        /// position of next Recording header
        /// </summary>
        private long fPosNextRecordingHdr = -1;

        /// <summary>
        /// position of next recording header position in recording header
        /// </summary>
        private long hdrFPosNextRecordingHdr = -1;

        /// <summary>
        /// position of current data chunk header
        /// </summary>
        private long fPosDataChunkHdr = -1;
        /// <summary>
        /// Position of the latest chunk header of any entity in the current recording, stored as
        /// FPosPrev in the next chunk; -1 until the first chunk.
        /// </summary>
        private long fPosPrevSegmentHdr = -1;

        /// <summary>
        /// Per entity, position of the FPosNextID field to patch when that entity's next chunk
        /// arrives: first in its description, then in its latest chunk header.
        /// </summary>
        private Dictionary<int, long> hdrFPosNextChSegmentHdr = new Dictionary<int, long>();

        /// <summary>
        /// Per entity, position of its latest chunk header, stored as FPosPrevID in its next chunk;
        /// -1 until its first chunk.
        /// </summary>
        private Dictionary<int, long> fPosPrevChSegmentHdr = new Dictionary<int, long>();

        /// <summary>
        /// Per entity, position of the FPosIndex placeholder in its description and position of its
        /// written index block; FinishRecording joins the two.
        /// </summary>
        private Dictionary<int, long> hdrFPosIndex = new Dictionary<int, long>();
        private Dictionary<int, long> fPosIndex = new Dictionary<int, long>();
        /// <summary>
        /// Per entity, a flat list of (reference value, chunk position) pairs, two longs for each
        /// indexed chunk.
        /// </summary>
        private Dictionary<int, List<long>> index = new Dictionary<int, List<long>>();
        /// <summary>
        /// Chunks written so far per entity, and the spacing of index entries: 100 chunks for
        /// frames, 10 for every other kind.
        /// </summary>
        private Dictionary<int, int> indexCount = new Dictionary<int, int>();
        private Dictionary<int, int> indexInterval = new Dictionary<int, int>();

        /// <summary>
        /// Scratch buffers reused across calls; each is replaced only when the needed size differs,
        /// so runs of equal-sized chunks allocate nothing.
        /// </summary>
        private byte[] writeDataByteBuffer = new byte[1];
        private byte[] writeSegmentByteBuffer = new byte[1];
        private byte[] writeEventByteBuffer = new byte[1];

        /// <summary>
        /// Header of the current recording. Its EntityMap turns (stream, id) into entity numbers,
        /// and the data writes accumulate its EntitySizes, which FinishRecording writes out.
        /// </summary>
        private RecordingHeader recordingHdr;
        /// <summary>
        /// Fixed en-US formatting for the filter cut-off frequencies, so their decimal separator
        /// does not follow the current culture.
        /// </summary>
        private readonly CultureInfo culture = new CultureInfo("en-US");

        /// <summary>
        /// Null until Open; every other method writes through it.
        /// </summary>
        private BinaryWriter file;

        #endregion

        #region public-methods

        /// <summary>
        /// Opens a data file for writing.
        /// </summary>
        /// <param name="fileName">The complete path of the file.</param>
        public void Open(string fileName)
        {
            // FileMode.Create truncates an existing file, so all positions stored later are
            // offsets into this fresh stream.
            this.file = new BinaryWriter(File.Open(fileName, System.IO.FileMode.Create));
        }

        /// <summary>
        /// Closes the current data file.
        /// </summary>
        public void Close()
        {
            // Disposing the BinaryWriter also closes the file stream. FinishRecording must run
            // first, or the current recording keeps its -1 placeholders.
            this.file.Close();
        }

        /// <summary>
        /// Writes the file header as a fixed sequence of fields. It must be the first write after
        /// Open, because WriteRecordingHdr seeks to the placeholder position recorded here.
        /// </summary>
        public void WriteFileHdr(FileHeader hdr)
        {
            lock (this.writeLock)
            {
                this.WriteField(50, "FileID", Magic);
                // The format version is the constant 16.
                this.WriteField(50, "FileVersion", 16.ToString());

                // Taken before the field is written, so it marks the placeholder's start;
                // WriteRecordingHdr later overwrites it with a field of the same 50-character
                // width.
                this.hdrFPosFirstRecordingHdr = this.file.BaseStream.Position;
                this.WriteField(50, "FPosFirstRecordingHdr", (-1).ToString());

                this.WriteField(100, "MeaName", hdr.MeaName);
                this.WriteField(50, "MeaSN", hdr.MeaSN);
                this.WriteField(100, "MeaLayout", hdr.MeaLayout);

                DateTime date = new DateTime(hdr.DateTicks);
                // Date is a readable invariant-culture rendering of the ticks, and DateTicks keeps
                // the exact value.
                this.WriteField(50, "Date", date.ToString(System.Globalization.CultureInfo.InvariantCulture));
                this.WriteField(50, "DateTicks", hdr.DateTicks.ToString());

                this.WriteField(50, "ProgramName", hdr.ProgramName);
                this.WriteField(50, "ProgramVersion", hdr.ProgramVersion);

                this.WriteField(50, "Guid", hdr.Guid.ToString());
                this.WriteField(50, "TickUnit", hdr.TickUnit.Type.ToString());
                this.WriteField(50, "TickUnitExponent", hdr.TickUnit.Exponent.ToString());

                // A comment longer than fieldCommentSize allows is cut by WriteField.
                this.WriteField(fieldCommentSize, "Comment", hdr.Comment);

                this.WriteField(50, "CheckSum", hdr.CheckSum.ToString());
            }
        }

        /// <summary>
        /// Starts a recording. It resets per-recording link and index state, links this header from
        /// the previous recording or from the file header, then writes the header with placeholders
        /// and every stream and entity description. Close each recording with FinishRecording
        /// before the next call, because this method clears the positions FinishRecording patches.
        /// </summary>
        public void WriteRecordingHdr(RecordingHeader hdr)
        {
            lock (this.writeLock)
            {
                // set file position indicators
                this.recordingHdr = hdr;
                // A new recording starts fresh chunk lists, so its first chunk gets FPosPrev of -1
                // and each entity's first chunk gets FPosPrevID of -1.
                this.fPosPrevSegmentHdr = -1;
                this.fPosPrevChSegmentHdr.Clear();


                // hdrFPosNextRecordingHdr is not among the values reset here, so at this point it
                // still refers to the previous recording's header.
                this.hdrFPosNextSegmentHdr = -1;
                this.hdrFPosNextChSegmentHdr.Clear();
                this.hdrFPosIndex.Clear();
                this.fPosIndex.Clear();
                this.index.Clear();
                this.indexCount.Clear();
                this.indexInterval.Clear();

                // write header to disk

                // if there is another recording, write position to this header and to the PrevRecHdr
                this.fPosNextRecordingHdr = this.file.BaseStream.Position;
                // This is -1 only for the file's first recording. For the second, it holds the
                // FPosNextRecordingHdr field of recording one, which receives this header's start.
                if (this.hdrFPosNextRecordingHdr != -1)
                {
                    this.file.BaseStream.Seek(this.hdrFPosNextRecordingHdr, SeekOrigin.Begin);
                    this.WriteField(50, "FPosNextRecordingHdr", this.fPosNextRecordingHdr.ToString());
                    // Seeking back to the end puts the new header after all existing data.
                    this.file.BaseStream.Seek(0, SeekOrigin.End);
                }
                else //else write position to the file header
                {
                    this.file.BaseStream.Seek(this.hdrFPosFirstRecordingHdr, SeekOrigin.Begin);
                    this.WriteField(50, "FPosFirstRecordingHdr", this.fPosNextRecordingHdr.ToString());
                    this.file.BaseStream.Seek(0, SeekOrigin.End);
                }

                this.WriteField(50, "RecordingID", hdr.RecordingID.ToString());

                // Head of the all-entity chunk list; WriteIndexInHeader patches it when the first
                // data chunk is written.
                this.hdrFPosNextSegmentHdr = this.file.BaseStream.Position;
                this.WriteField(50, "FPosNext", (-1).ToString());

                // Kept so the next WriteRecordingHdr can link the following recording here.
                this.hdrFPosNextRecordingHdr = this.file.BaseStream.Position;
                this.WriteField(50, "FPosNextRecordingHdr", (-1).ToString());

                // FinishRecording overwrites this with the position of the entity-size trailer.
                this.hdrFPosEntitySizes = this.file.BaseStream.Position;
                this.WriteField(50, "FPosEntitySizes", (-1).ToString());

                this.WriteField(50, "RecordingType", hdr.RecordingType);

                this.WriteField(50, "TimeStamp", hdr.TimeStamp.ToString());

                // Duration from the header is written now, and FinishRecording replaces it with
                // the value passed there.
                this.hdrFPosDuration = this.file.BaseStream.Position;
                this.WriteField(50, "Duration", hdr.Duration.ToString());

                this.WriteField(200, "Label", hdr.Label);

                // Total over the five stream kinds. The descriptions below follow in the order
                // frame, analog, event, segment, time stamp.
                int streams = 0;
                streams += hdr.FrameStreams.Count;
                streams += hdr.AnalogStreams.Count;
                streams += hdr.EventStreams.Count;
                streams += hdr.SegmentStreams.Count;
                streams += hdr.TimeStampStreams.Count;
                this.WriteField(50, "Streams", streams.ToString());

                this.WriteFrameStreams(hdr);
                this.WriteAnalogStreams(hdr);
                this.WriteEventStreams(hdr);
                this.WriteSegmentStreams(hdr);
                this.WriteTimeStampStreams(hdr);

                // The recording comment follows all stream descriptions.
                this.WriteField(fieldCommentSize, "Comment", hdr.Comment);
            }
        }

        /// <summary>
        /// Writes each frame stream's description and, per frame entity, its placeholders,
        /// geometry, conversion factors and filter settings. It also registers the entity in every
        /// per-entity dictionary, with an index interval of 100.
        /// </summary>
        private void WriteFrameStreams(RecordingHeader _hdr)
        {
            //do it for every stream
            foreach (Guid stream in _hdr.FrameStreams.Keys)
            {
                //write StreamStart
                this.WriteField(50, "Stream", _hdr.FrameStreams[stream].Stream.ToString());
                this.WriteField(50, "DataType", _hdr.FrameStreams[stream].StreamType.ToString());
                this.WriteField(50, "SubDataType", _hdr.FrameStreams[stream].DataSubType.ToString());
                this.WriteField(200, "Label", _hdr.FrameStreams[stream].Label);
                this.WriteField(100, "SourceStream", _hdr.FrameStreams[stream].SourceStream.ToString());

                // Entities is the count of the stream's items, each mapped to a file-wide entity
                // number through EntityMap.
                Dictionary<int, InfoFrame> items = _hdr.FrameStreams[stream].Entities.GetItems();

                this.WriteField(50, "Entities", items.Count.ToString());

                //iterate frames in this stream
                foreach (InfoFrame frame in items.Values)
                {
                    // EntityMap must contain this stream and frame ID, or the indexer throws
                    // KeyNotFoundException. An entity number seen twice in one recording makes the
                    // Add calls below throw ArgumentException.
                    int entity = _hdr.EntityMap[stream][frame.ID];

                    //prepare previous data chunk header
                    this.fPosPrevChSegmentHdr.Add(entity, -1);

                    //write Frame header
                    this.WriteField(50, "Entity", entity.ToString());

                    //prepare next chunk header
                    this.hdrFPosNextChSegmentHdr.Add(entity, this.file.BaseStream.Position);
                    // Placeholder patched by this entity's first chunk, the head of its own chunk
                    // list.
                    this.WriteField(50, "FPosNextID", (-1).ToString());


                    //prepare file index
                    this.hdrFPosIndex.Add(entity, this.file.BaseStream.Position);
                    // Placeholder patched by FinishRecording with the position of this entity's
                    // index block.
                    this.WriteField(50, "FPosIndex", (-1).ToString());


                    this.WriteField(50, "ReferenceLeft", frame.ReferenceFrame.Left.ToString());
                    this.WriteField(50, "ReferenceTop", frame.ReferenceFrame.Top.ToString());
                    this.WriteField(50, "ReferenceRight", frame.ReferenceFrame.Right.ToString());
                    this.WriteField(50, "ReferenceBottom", frame.ReferenceFrame.Bottom.ToString());

                    this.WriteField(50, "FrameID", frame.ID.ToString());
                    this.WriteField(50, "GroupID", frame.GroupID.ToString());

                    this.WriteField(200, "Label", frame.Label);
                    this.WriteField(50, "Left", frame.Frame.Left.ToString());
                    this.WriteField(50, "Top", frame.Frame.Top.ToString());
                    this.WriteField(50, "Right", frame.Frame.Right.ToString());
                    this.WriteField(50, "Bottom", frame.Frame.Bottom.ToString());
                    this.WriteField(50, "RawDataType", frame.RawDataType.ToString());
                    this.WriteField(50, "ADZero", frame.ADZero.ToString());
                    this.WriteField(50, "ADCBits", frame.ADCBits.ToString());
                    this.WriteField(50, "Unit", frame.Unit.Type.ToString());
                    this.WriteField(50, "Exponent", frame.Unit.Exponent.ToString());


                    // The count written is that of the selected sensors, while the values below
                    // cover every cell of the Frame rectangle.
                    List<Location> selectedSensors = frame.GetSelectedSensors();
                    this.WriteField(50, "ConversionFactors", selectedSensors.Count.ToString());
                    string toWrite = "";
                    // Columns are outer and rows inner, with inclusive bounds. For Left 0, Right
                    // 1, Top 0, Bottom 1 the order is (0,0), (0,1), (1,0), (1,1): four
                    // space-separated values.
                    for (int x = frame.Frame.Left; x <= frame.Frame.Right; x++)
                        for (int y = frame.Frame.Top; y <= frame.Frame.Bottom; y++)
                            toWrite = toWrite + frame.GetSensorConversionFactor(x, y).ToString() + " ";
                    toWrite = toWrite.TrimEnd(' ');
                    // The list length is unbounded, so it goes into a sized field with its length
                    // first instead of a fixed-width one.
                    this.WriteSizedField(toWrite);

                    this.WriteField(50, "Tick", frame.Tick.ToString());
                    this.WriteField(50, "HighPassFilterType", frame.HighPassFilterType);
                    this.WriteField(50, "HighPassFilterOrder", frame.HighPassFilterOrder.ToString());
                    this.WriteField(50, "HighPassFilterCutOffFrequency", frame.HighPassFilterCutOffFrequency.ToString(this.culture));
                    this.WriteField(50, "LowPassFilterType", frame.LowPassFilterType);
                    this.WriteField(50, "LowPassFilterOrder", frame.LowPassFilterOrder.ToString());
                    this.WriteField(50, "LowPassFilterCutOffFrequency", frame.LowPassFilterCutOffFrequency.ToString(this.culture));

                    // The first chunk, and every 100th after it, gets an index entry for this
                    // frame entity.
                    this.index.Add(entity, new List<long>());
                    this.indexCount.Add(entity, 0);
                    this.indexInterval.Add(entity, 100);
                }
            }
        }

        /// <summary>
        /// Writes each analog stream's description and, per channel entity, the same placeholders
        /// as frames followed by the channel settings from WriteChannel; index interval 10.
        /// </summary>
        private void WriteAnalogStreams(RecordingHeader _hdr)
        {
            //do it for every stream
            foreach (Guid stream in _hdr.AnalogStreams.Keys)
            {
                //write StreamStart
                this.WriteField(50, "Stream", _hdr.AnalogStreams[stream].Stream.ToString());
                this.WriteField(50, "DataType", _hdr.AnalogStreams[stream].StreamType.ToString());
                this.WriteField(50, "SubDataType", _hdr.AnalogStreams[stream].DataSubType.ToString());
                this.WriteField(200, "Label", _hdr.AnalogStreams[stream].Label);
                this.WriteField(100, "SourceStream", _hdr.AnalogStreams[stream].SourceStream.ToString());

                Dictionary<int, InfoChannel> items = _hdr.AnalogStreams[stream].Entities.GetItems();

                this.WriteField(50, "Entities", items.Count.ToString());

                //iterate channels in this stream
                foreach (InfoChannel ch in items.Values)
                {
                    int entity = _hdr.EntityMap[stream][ch.ID];

                    //prepare previous data chunk header
                    this.fPosPrevChSegmentHdr.Add(entity, -1);

                    //write Channel header
                    this.WriteField(50, "Entity", entity.ToString());

                    //prepare next chunk header
                    this.hdrFPosNextChSegmentHdr.Add(entity, this.file.BaseStream.Position);
                    this.WriteField(50, "FPosNextID", (-1).ToString());

                    //prepare file index
                    this.hdrFPosIndex.Add(entity, this.file.BaseStream.Position);
                    this.WriteField(50, "FPosIndex", (-1).ToString());

                    this.WriteChannel(ch);

                    this.index.Add(entity, new List<long>());
                    this.indexCount.Add(entity, 0);
                    this.indexInterval.Add(entity, 10);
                }
            }
        }

        /// <summary>
        /// Writes each event entity's placeholders, identity and raw data type, then the full
        /// settings of each source channel in SourceChannels order; index interval 10.
        /// </summary>
        private void WriteEventStreams(RecordingHeader _hdr)
        {

            //do it for every event stream
            foreach (Guid stream in _hdr.EventStreams.Keys)
            {
                //write EventStart
                this.WriteField(50, "Stream", _hdr.EventStreams[stream].Stream.ToString());
                this.WriteField(50, "DataType", _hdr.EventStreams[stream].StreamType.ToString());
                this.WriteField(50, "SubDataType", _hdr.EventStreams[stream].DataSubType.ToString());
                this.WriteField(200, "Label", _hdr.EventStreams[stream].Label);
                this.WriteField(100, "SourceStream", _hdr.EventStreams[stream].SourceStream.ToString());

                Dictionary<int, InfoEvent> items = _hdr.EventStreams[stream].Entities.GetItems();

                this.WriteField(50, "Entities", items.Count.ToString());

                //iterate events in this stream
                foreach (InfoEvent e in items.Values)
                {
                    int entity = _hdr.EntityMap[stream][e.ID];

                    //prepare previous data chunk header
                    this.fPosPrevChSegmentHdr.Add(entity, -1);

                    //write Event header
                    this.WriteField(50, "Entity", entity.ToString());

                    //prepare next chunk header
                    this.hdrFPosNextChSegmentHdr.Add(entity, this.file.BaseStream.Position);
                    this.WriteField(50, "FPosNextID", (-1).ToString());

                    //prepare file index
                    this.hdrFPosIndex.Add(entity, this.file.BaseStream.Position);
                    this.WriteField(50, "FPosIndex", (-1).ToString());

                    this.WriteField(50, "EventID", e.ID.ToString());
                    this.WriteField(50, "GroupID", e.GroupID.ToString());

                    this.WriteField(200, "Label", e.Label);

                    this.WriteField(50, "RawDataType", e.RawDataType.ToString());

                    // Tells a reader how many WriteChannel blocks follow for this event.
                    this.WriteField(50, "SourceChannels", e.SourceChannels.Count.ToString());

                    foreach (int chid in e.SourceChannels.Keys)
                    {
                        InfoChannel ch = e.SourceChannels[chid];

                        this.WriteChannel(ch);

                    }

                    this.index.Add(entity, new List<long>());
                    this.indexCount.Add(entity, 0);
                    this.indexInterval.Add(entity, 10);
                }
            }
        }

        /// <summary>
        /// Writes one channel's settings as fixed-width fields. Analog entity descriptions and the
        /// source channels of event, time stamp and segment entities all use it, so any change here
        /// alters all of those layouts.
        /// </summary>
        private void WriteChannel(InfoChannel info)
        {
            this.WriteField(50, "ChID", info.ID.ToString());
            this.WriteField(50, "GroupID", info.GroupID.ToString());

            this.WriteField(200, "Label", info.Label);

            this.WriteField(50, "RawDataType", info.RawDataType.ToString());
            this.WriteField(50, "ADZero", info.ADZero.ToString());
            this.WriteField(50, "ADCBits", info.ADCBits.ToString());
            this.WriteField(50, "Unit", info.Unit.Type.ToString());
            this.WriteField(50, "Exponent", info.Unit.Exponent.ToString());
            this.WriteField(50, "ConversionFactor", info.ConversionFactor.ToString());
            // Width 20 minus the 14-character name and 3 leaves room for three characters: longer
            // values keep only their first three.
            this.WriteField(20, "ElectrodeGroup", info.ElectrodeGroup.ToString());
            this.WriteField(50, "Tick", info.Tick.ToString());
            this.WriteField(50, "HighPassFilterType", info.HighPassFilterType);
            this.WriteField(50, "HighPassFilterOrder", info.HighPassFilterOrder.ToString());
            this.WriteField(50, "HighPassFilterCutOffFrequency", info.HighPassFilterCutOffFrequency.ToString(this.culture));
            this.WriteField(50, "LowPassFilterType", info.LowPassFilterType);
            this.WriteField(50, "LowPassFilterOrder", info.LowPassFilterOrder.ToString());
            this.WriteField(50, "LowPassFilterCutOffFrequency", info.LowPassFilterCutOffFrequency.ToString(this.culture));
        }

        /// <summary>
        /// Writes each time stamp entity's placeholders, identity and unit, then its source
        /// channels through WriteChannel; index interval 10.
        /// </summary>
        private void WriteTimeStampStreams(RecordingHeader _hdr)
        {

            //do it for every time stamp stream
            foreach (Guid stream in _hdr.TimeStampStreams.Keys)
            {
                //write EventStart
                this.WriteField(50, "Stream", _hdr.TimeStampStreams[stream].Stream.ToString());
                this.WriteField(50, "DataType", _hdr.TimeStampStreams[stream].StreamType.ToString());
                this.WriteField(50, "SubDataType", _hdr.TimeStampStreams[stream].DataSubType.ToString());
                this.WriteField(200, "Label", _hdr.TimeStampStreams[stream].Label);
                this.WriteField(100, "SourceStream", _hdr.TimeStampStreams[stream].SourceStream.ToString());

                Dictionary<int, InfoTimeStamp> items = _hdr.TimeStampStreams[stream].Entities.GetItems();

                this.WriteField(50, "Entities", items.Count.ToString());

                //iterate events in this stream
                foreach (InfoTimeStamp e in items.Values)
                {
                    int entity = _hdr.EntityMap[stream][e.ID];

                    //prepare previous data chunk header
                    this.fPosPrevChSegmentHdr.Add(entity, -1);

                    //write Event header
                    this.WriteField(50, "Entity", entity.ToString());

                    //prepare next chunk header
                    this.hdrFPosNextChSegmentHdr.Add(entity, this.file.BaseStream.Position);
                    this.WriteField(50, "FPosNextID", (-1).ToString());

                    //prepare file index
                    this.hdrFPosIndex.Add(entity, this.file.BaseStream.Position);
                    this.WriteField(50, "FPosIndex", (-1).ToString());

                    this.WriteField(50, "TimeStampID", e.ID.ToString());
                    this.WriteField(50, "GroupID", e.GroupID.ToString());

                    this.WriteField(200, "Label", e.Label);

                    // These unit fields are named UnitType and UnitExponent, unlike Unit and
                    // Exponent in WriteChannel.
                    this.WriteField(50, "UnitType", e.Unit.Type.ToString());
                    this.WriteField(50, "UnitExponent", e.Unit.Exponent.ToString());

                    this.WriteField(50, "SourceChannels", e.SourceChannels.Count.ToString());

                    foreach (int chid in e.SourceChannels.Keys)
                    {
                        InfoChannel ch = e.SourceChannels[chid];

                        this.WriteChannel(ch);
                    }

                    this.index.Add(entity, new List<long>());
                    this.indexCount.Add(entity, 0);
                    this.indexInterval.Add(entity, 10);
                }
            }
        }

        /// <summary>
        /// Writes each segment entity's placeholders, identity, type, pre and post intervals, then
        /// its source channels through WriteChannel; index interval 10.
        /// </summary>
        private void WriteSegmentStreams(RecordingHeader _hdr)
        {
            //do it for every stream
            foreach (Guid stream in _hdr.SegmentStreams.Keys)
            {
                //write StreamStart
                this.WriteField(50, "Stream", _hdr.SegmentStreams[stream].Stream.ToString());
                this.WriteField(50, "DataType", _hdr.SegmentStreams[stream].StreamType.ToString());
                this.WriteField(50, "SubDataType", _hdr.SegmentStreams[stream].DataSubType.ToString());
                this.WriteField(200, "Label", _hdr.SegmentStreams[stream].Label);
                this.WriteField(100, "SourceStream", _hdr.SegmentStreams[stream].SourceStream.ToString());

                Dictionary<int, InfoSegment> items = _hdr.SegmentStreams[stream].Entities.GetItems();

                this.WriteField(50, "Entities", items.Count.ToString());

                //iterate segments in this stream
                foreach (InfoSegment segment in items.Values)
                {
                    int entity = _hdr.EntityMap[stream][segment.ID];

                    //prepare previous data chunk header
                    this.fPosPrevChSegmentHdr.Add(entity, -1);

                    //write Segment header
                    this.WriteField(50, "Entity", entity.ToString());

                    //prepare next chunk header
                    this.hdrFPosNextChSegmentHdr.Add(entity, this.file.BaseStream.Position);
                    this.WriteField(50, "FPosNextID", (-1).ToString());

                    //prepare file index
                    this.hdrFPosIndex.Add(entity, this.file.BaseStream.Position);
                    this.WriteField(50, "FPosIndex", (-1).ToString());

                    this.WriteField(50, "SegmentID", segment.ID.ToString());
                    this.WriteField(50, "GroupID", segment.GroupID.ToString());
                    this.WriteField(50, "SegmentType", segment.SegmentType.ToString());

                    this.WriteField(200, "Label", segment.Label);

                    this.WriteField(50, "PreInterval", segment.PreInterval.ToString());
                    this.WriteField(50, "PostInterval", segment.PostInterval.ToString());

                    this.WriteField(50, "SourceChannels", segment.SourceChannels.Count.ToString());
                    foreach (int id in segment.SourceChannels.Keys)
                    {

                        InfoChannel ch = segment.SourceChannels[id];

                        this.WriteChannel(ch);

                    }
                    
                    this.index.Add(entity, new List<long>());
                    this.indexCount.Add(entity, 0);
                    this.indexInterval.Add(entity, 10);
                }
            }
        }

        /// <summary>
        /// Closes the current recording. It appends entity sizes and one index block per entity,
        /// patches FPosEntitySizes, Duration and each entity's FPosIndex, and ends at the end of
        /// the file. Call it once per WriteRecordingHdr: a second call adds existing keys to
        /// fPosIndex and throws ArgumentException.
        /// </summary>
        public void FinishRecording(long duration)
        {
            lock (this.writeLock)
            {
                // Start of the trailer, written into the recording header further down.
                this.fPosEntitySizes = this.file.BaseStream.Position; // remember current position

                // write entity sizes
                this.WriteField(50, "EntitySizes", this.recordingHdr.EntitySizes.Count.ToString());
                foreach (int entity in this.recordingHdr.EntitySizes.Keys)
                {
                    this.WriteField(50, "Entity", entity.ToString());
                    this.WriteField(50, "Size", this.recordingHdr.EntitySizes[entity].ToString());
                }

                // Copied once, so the blocks are written and their positions later patched in the
                // same entity order.
                List<int> entities = new List<int>(this.index.Keys);

                for (int i = 0; i < entities.Count; i++)
                {
                    int entity = entities[i];
                    // Each long takes 8 bytes. An entity with 3 indexed chunks holds 6 longs, a
                    // 48-byte block, and its Size field reads 6, counting longs rather than pairs.
                    // BlockCopy keeps the machine's byte order.
                    byte[] toWrite = new byte[this.index[entity].Count * 8];
                    Buffer.BlockCopy(this.index[entity].ToArray(), 0, toWrite, 0, this.index[entity].Count * 8);

                    this.fPosIndex.Add(entity, this.file.BaseStream.Position);
                    this.WriteField(50, "EntityIndex", entity.ToString());
                    this.WriteField(50, "Size", this.index[entity].Count.ToString());
                    this.file.Write(toWrite, 0, toWrite.Length);
                }

                // go back to recording header and write remaining values
                if (this.hdrFPosEntitySizes != -1)
                {
                    // After patching, the position is reset to -1, so it is not patched again
                    // until the next recording header sets it.
                    this.file.BaseStream.Seek(this.hdrFPosEntitySizes, SeekOrigin.Begin);
                    this.WriteField(50, "FPosEntitySizes", this.fPosEntitySizes.ToString());
                    this.hdrFPosEntitySizes = -1;
                }

                // go back to recording header and write duration
                if (this.hdrFPosDuration != -1)
                {
                    this.file.BaseStream.Seek(this.hdrFPosDuration, SeekOrigin.Begin);
                    this.WriteField(50, "Duration", duration.ToString());
                    this.hdrFPosDuration = -1;
                }

                // write index information
                for (int i = 0; i < entities.Count; i++)
                {
                    // hdrFPosIndex has an entry for every key in index, since the description
                    // writers add both together.
                    int entity = entities[i];

                    // go back to header to write index position
                    this.file.BaseStream.Seek(this.hdrFPosIndex[entity], SeekOrigin.Begin);
                    this.WriteField(50, "FPosIndex", this.fPosIndex[entity].ToString());
                }

                // go to end of file
                this.file.BaseStream.Seek(0, SeekOrigin.End);
            }
        }

        /// <summary>
        /// Appends one chunk of samples for an analog entity. typeSize must be the byte size of T,
        /// because chSize is a byte count: 1000 shorts with typeSize 2 give Size 2000, while
        /// EntitySizes grows by 1000 samples.
        /// </summary>
        public void WriteAnalog<T>(Guid stream, int id, long timeStamp, T[] data, int typeSize) where T : struct
        {
            lock (this.writeLock)
            {
                int entity = this.recordingHdr.EntityMap[stream][id];
                int chSize = data.Length * typeSize;

                // After a size change the buffer is exactly chSize long, so writing its full
                // length writes exactly the copied payload.
                if (this.writeDataByteBuffer.Length != chSize)
                    this.writeDataByteBuffer = new byte[chSize];

                // Buffer.BlockCopy accepts only arrays of primitive types and throws if chSize
                // exceeds the byte length of data.
                Buffer.BlockCopy(data, 0, this.writeDataByteBuffer, 0, chSize);

                // The chunk header goes before the payload so its position is the one linked and
                // indexed. indexCount rises only afterwards, so the index check sees the count of
                // earlier chunks.
                this.WriteChannelChunkHeader(entity, timeStamp);

                this.WriteField(50, "TimeStamp", timeStamp.ToString());
                this.WriteField(50, "Size", chSize.ToString());

                this.file.Write(this.writeDataByteBuffer, 0, this.writeDataByteBuffer.Length);
                this.indexCount[entity]++;
                this.recordingHdr.EntitySizes[entity] += data.Length;
            }
        }

        /// <summary>
        /// Same layout as WriteAnalog, but EntitySizes counts frames, one per call, not samples.
        /// </summary>
        public void WriteFrame<T>(Guid stream, int id, long timeStamp, T[] data, int typeSize) where T : struct
        {
            lock (this.writeLock)
            {
                int entity = this.recordingHdr.EntityMap[stream][id];
                int chSize = data.Length * typeSize;

                if (this.writeDataByteBuffer.Length != chSize)
                    this.writeDataByteBuffer = new byte[chSize];

                Buffer.BlockCopy(data, 0, this.writeDataByteBuffer, 0, chSize);

                this.WriteChannelChunkHeader(entity, timeStamp);

                this.WriteField(50, "TimeStamp", timeStamp.ToString());
                this.WriteField(50, "Size", chSize.ToString());

                this.file.Write(this.writeDataByteBuffer, 0, this.writeDataByteBuffer.Length);
                this.indexCount[entity]++;
                this.recordingHdr.EntitySizes[entity]++;
            }
        }

        /// <summary>
        /// Appends one segment chunk with a payload per source entity, each preceded by its
        /// SourceEntity field, and a closing Tag (-1 by default). EntitySizes counts one per call.
        /// </summary>
        public void WriteSegment<T>(Guid stream, int id, long timeStamp, Dictionary<int, T[]> data, int typeSize, int tag = -1) where T : struct
        {
            lock (this.writeLock)
            {
                int entity = this.recordingHdr.EntityMap[stream][id];
                int chSize = 0;

                // Only the first entry sets chSize and the buffer size, and every entry is then
                // copied with that byte count, so all arrays are taken to be one length. With no
                // entries chSize stays 0, and the chunk holds only its fields and the tag.
                foreach (KeyValuePair<int, T[]> dat in data)
                {
                    chSize = dat.Value.Length * typeSize;
                    if (this.writeSegmentByteBuffer.Length != chSize)
                        this.writeSegmentByteBuffer = new byte[chSize];
                    break;
                }

                this.WriteChannelChunkHeader(entity, timeStamp);

                this.WriteField(50, "TimeStamp", timeStamp.ToString());
                this.WriteField(50, "Size", chSize.ToString());
                this.WriteField(50, "SourceEntities", data.Count.ToString());

                foreach (KeyValuePair<int, T[]> dat in data)
                {
                    Buffer.BlockCopy(dat.Value, 0, this.writeSegmentByteBuffer, 0, chSize);

                    this.WriteField(50, "SourceEntity", dat.Key.ToString());
                    this.file.Write(this.writeSegmentByteBuffer, 0, this.writeSegmentByteBuffer.Length);
                }

                this.WriteField(50, "Tag", tag.ToString());

                this.indexCount[entity]++;
                this.recordingHdr.EntitySizes[entity]++;
            }
        }

        /// <summary>
        /// Like WriteAnalog, but with an extra Duration field and its own scratch buffer;
        /// EntitySizes counts events, one per call.
        /// </summary>
        public void WriteEvent<T>(Guid stream, int id, long timeStamp, long duration, T[] data, int typeSize) where T : struct
        {
            lock (this.writeLock)
            {
                int entity = this.recordingHdr.EntityMap[stream][id];
                int chSize = data.Length * typeSize;

                if (this.writeEventByteBuffer.Length != chSize)
                    this.writeEventByteBuffer = new byte[chSize];

                Buffer.BlockCopy(data, 0, this.writeEventByteBuffer, 0, chSize);

                this.WriteChannelChunkHeader(entity, timeStamp);

                this.WriteField(50, "TimeStamp", timeStamp.ToString());
                this.WriteField(50, "Duration", duration.ToString());
                this.WriteField(50, "Size", chSize.ToString());

                this.file.Write(this.writeEventByteBuffer, 0, this.writeEventByteBuffer.Length);
                this.indexCount[entity]++;
                this.recordingHdr.EntitySizes[entity]++;
            }
        }

        /// <summary>
        /// Appends a chunk of time stamps for the range from..to, with from as the index reference.
        /// Each element is written as its Timestamp and then its Tag, so Size counts elements
        /// rather than bytes, and EntitySizes grows by the element count.
        /// </summary>
        public void WriteTimeStamp(Guid stream, int id, long from, long to, TimeStamp[] data)
        {
            lock (this.writeLock)
            {
                int entity = this.recordingHdr.EntityMap[stream][id];

                this.WriteChannelChunkHeader(entity, from);

                this.WriteField(50, "From", from.ToString());
                this.WriteField(50, "To", to.ToString());
                this.WriteField(50, "Size", data.Length.ToString());

                foreach (TimeStamp t in data)
                {
                    this.file.Write(t.Timestamp);
                    this.file.Write(t.Tag);
                }

                this.indexCount[entity]++;
                this.recordingHdr.EntitySizes[entity] += data.Length;
            }
        }

        /// <summary>
        /// Appends the mean and standard deviation for a range. The copies into local buffers
        /// happen before the lock is taken. stddev is copied with the byte count of mean, so it
        /// must be at least as long.
        /// </summary>
        public void WriteAverage<T>(Guid stream, int id, long from, long to, T[] mean, T[] stddev, int samples, int typeSize) where T : struct
        {
            int chSize = mean.Length * typeSize;

            byte[] meanBuffer = new byte[chSize];
            byte[] stddevBuffer = new byte[chSize];

            Buffer.BlockCopy(mean, 0, meanBuffer, 0, chSize);
            Buffer.BlockCopy(stddev, 0, stddevBuffer, 0, chSize);

            lock (this.writeLock)
            {
                int entity = this.recordingHdr.EntityMap[stream][id];

                // The reference passed to the index is the entity's chunk counter, not a time, so
                // this entity's index pairs chunk numbers with positions.
                this.WriteChannelChunkHeader(entity, this.indexCount[entity]);
                this.WriteField(50, "Index", this.indexCount[entity].ToString());

                this.WriteField(50, "From", from.ToString());
                this.WriteField(50, "To", to.ToString());
                this.WriteField(50, "Samples", samples.ToString());

                // An empty value makes WriteField write the name alone, marking the start of each
                // block.
                this.WriteField(50, "Mean", "");
                this.WriteField(50, "Size", chSize.ToString());
                this.file.Write(meanBuffer, 0, meanBuffer.Length);

                this.WriteField(50, "StdDev", "");
                this.WriteField(50, "Size", chSize.ToString());
                this.file.Write(stddevBuffer, 0, stddevBuffer.Length);

                this.indexCount[entity]++;
                this.recordingHdr.EntitySizes[entity]++;
            }
        }

        #endregion

        #region private-methods

        /// <summary>
        /// Writes a new chunk's link fields at the current end and splices the chunk into both
        /// lists. For entity 5's third chunk at offset 9000, the FPosNext of the previous chunk of
        /// any entity and the FPosNextID of entity 5's second chunk both become 9000, and the new
        /// header stores those chunks' positions as FPosPrev and FPosPrevID.
        /// </summary>
        private void WriteChannelChunkHeader(int channel, long refTime)
        {
            this.fPosDataChunkHdr = this.file.BaseStream.Position;

            // check if we have to write an index
            if ((this.indexCount[channel] % this.indexInterval[channel]) == 0)
            {
                // indexCount starts at 0, so the first chunk is always indexed; with interval 10,
                // chunks 0, 10, 20 and so on add a (refTime, position) pair.
                this.index[channel].Add(refTime);
                this.index[channel].Add(this.fPosDataChunkHdr);
            }

            // Runs before the hdr positions move below, while they still point at the previous
            // chunks' placeholders.
            WriteIndexInHeader(channel, this.fPosDataChunkHdr);

            this.WriteField(50, "Entity", channel.ToString());
            this.WriteField(50, "FPosPrev", this.fPosPrevSegmentHdr.ToString());
            this.fPosPrevSegmentHdr = this.fPosDataChunkHdr;

            this.WriteField(50, "FPosPrevID", this.fPosPrevChSegmentHdr[channel].ToString());
            // fPosPrevSegmentHdr now equals this chunk's position, so this entity's latest-chunk
            // entry becomes this chunk as well.
            this.fPosPrevChSegmentHdr[channel] = this.fPosPrevSegmentHdr;

            // These two placeholder positions are kept for the next chunk of any entity and the
            // next chunk of this entity to patch.
            this.hdrFPosNextSegmentHdr = this.file.BaseStream.Position;
            this.WriteField(50, "FPosNext", (-1).ToString());

            this.hdrFPosNextChSegmentHdr[channel] = this.file.BaseStream.Position;
            this.WriteField(50, "FPosNextID", (-1).ToString());
        }

        /// <summary>
        /// Overwrites the pending FPosNext and FPosNextID placeholders with the new chunk's
        /// position, here passed as index. The fields keep their width, so nothing after them
        /// moves.
        /// </summary>
        private void WriteIndexInHeader(int channel, long index)
        {
            // goto header of last write and write position of next header
            long currPos = this.file.BaseStream.Seek(this.hdrFPosNextSegmentHdr, SeekOrigin.Begin);
            this.WriteField(50, "FPosNext", index.ToString());

            // goto header of last write of this entity
            this.file.BaseStream.Seek(this.hdrFPosNextChSegmentHdr[channel], SeekOrigin.Begin);
            this.WriteField(50, "FPosNextID", index.ToString());

            // go back to the end
            this.file.BaseStream.Seek(0, SeekOrigin.End);
        }

        /// <summary>
        /// Writes one line of fixed width siz: name, '=', value, space padding, then eol. For siz
        /// 50, id FPosNext and value -1, 2 + 8 + 3 &lt; 50, so "FPosNext=-1" is padded to 50 minus
        /// eol's length. A value failing that test is cut to siz - id.Length - 3 characters:
        /// ProgramName with a 40-character value keeps 36. An empty value writes the name alone.
        /// </summary>
        private void WriteField(int siz, string id, string str)
        {
            // concatenate id, valuestring and space-fill to complete field
            string toWrite;

            if (str.Length == 0)
                toWrite = id;
            else if (str.Length + id.Length + 3 < siz)
                toWrite = id + "=" + str;
            else
                toWrite = id + "=" + str.Substring(0, (siz - id.Length - 3));

            // Fixed width, with ASCII text encoded one byte per character by BinaryWriter's
            // default UTF-8 encoding, is what lets later seeks overwrite a placeholder without
            // shifting the data after it.
            toWrite = toWrite.PadRight(siz - eol.Length, ' ');
            toWrite += eol;

            // Write(char[]) writes the encoded characters with no length prefix, unlike
            // Write(string).
            this.file.Write(toWrite.ToCharArray());
        }
        /// <summary>
        /// Writes values of unbounded length. A FieldSize field gives the character count including
        /// eol, then the raw text follows. Unlike WriteField, nothing is padded or cut, so such a
        /// field cannot be patched in place later.
        /// </summary>
        private void WriteSizedField(string toWrite)
        {
            toWrite = toWrite + eol;
            this.WriteField(50, "FieldSize", toWrite.Length.ToString());
            this.file.Write(toWrite.ToCharArray());
        }
 
        #endregion
    }
}
