/*
 * Builds a small recording file with the library's Writer and publishes the values written to it,
 * so that reader and writer tests can compare against them. The constructor only picks a fresh
 * temporary folder and file path. Write must be called before the file is read: it writes the file
 * header, then a recording header that declares all four streams, then the analog chunks, events,
 * time stamps and segments, and it ends with FinishRecording and Close. Sample and Cutout compute
 * the expected values from indices, so tests need not keep copies. Dispose removes the folder and
 * everything in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Branelor.DataStream;
using Branelor.RawDataFileIO;

namespace SolneNor.Tests.RawDataFileIO
{
    /// <summary>
    /// Writes one small recording with the first commit's Writer, as a recorder does: 3 analog channels (tick 100 µs,
    /// 5 chunks of 10 samples, sample value = 1000 * channel + 10 * chunk + index), 1 event entity, 2 spike time stamp
    /// entities and 1 spike cutout entity with 2 source channels. Duration 5000 µs.
    /// </summary>
    internal sealed class RawRecording : IDisposable
    {
        public const string Magic = "SOLNENOR_SUITE";
        public const long Tick = 100;
        public const int ChunkSamples = 10;
        public const int Chunks = 5;
        /// <summary>
        /// 5 * 10 * 100 = 5000 µs: the last chunk starts at 4000 µs and its ten samples, 100 µs
        /// apart, end at 5000 µs.
        /// </summary>
        public const long Duration = Chunks * ChunkSamples * Tick;

        /// <summary>
        /// Fixed Guids let tests look the streams up by key. The analog Guid is also given as the
        /// source stream of the spike and cutout streams.
        /// </summary>
        public static readonly Guid Analog = new Guid("11111111-0000-0000-0000-000000000001");
        public static readonly Guid Events = new Guid("11111111-0000-0000-0000-000000000002");
        public static readonly Guid Spikes = new Guid("11111111-0000-0000-0000-000000000003");
        public static readonly Guid Cutouts = new Guid("11111111-0000-0000-0000-000000000004");
        /// <summary>
        /// These IDs serve as entity IDs in WriteAnalog and as the keys that GetChannelData
        /// returns.
        /// </summary>
        public static readonly int[] Channels = { 1, 2, 3 };

        // (time stamp, duration, info) of the events of event entity 1
        public static readonly long[][] EventList = { new long[] { 1200, 50, 7 }, new long[] { 2600, 0, 8 }, new long[] { 4100, 300, 9 } };
        // spike time stamps (time stamp, tag) per time stamp entity, written in windows [0, 2500) and [2500, 5000)
        public static readonly Dictionary<int, long[][]> SpikeList = new Dictionary<int, long[][]>
        {
            { 1, new[] { new long[] { 700, 0 }, new long[] { 1800, 1 }, new long[] { 3300, 2 } } },
            { 2, new[] { new long[] { 1600, 0 }, new long[] { 4400, 1 } } },
        };
        // time stamps and tags of the cutouts of segment entity 1
        public static readonly long[] CutoutTimes = { 700, 1800, 3300 };
        /// <summary>
        /// The cutout times equal the spike times of time stamp entity 1. CutoutTags[n] belongs to
        /// the cutout at CutoutTimes[n].
        /// </summary>
        public static readonly int[] CutoutTags = { 0, 1, 2 };

        /// <summary>
        /// Each instance gets its own folder, so tests that run side by side never share a file.
        /// </summary>
        public string Folder { get; }
        public string File { get; }

        public RawRecording()
        {
            // The "N" format gives the Guid as 32 hex digits without hyphens, so the name is safe
            // in a path.
            Folder = Path.Combine(Path.GetTempPath(), "SolneNorRaw_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            File = Path.Combine(Folder, "recording.raw");
        }

        /// <summary>
        /// Because index &lt; ChunkSamples, 10 * chunk + index is the sample's overall position n,
        /// so the value is 1000 * channel + n. For example, Sample(2, 3, 4) = 2034 is sample 34 of
        /// channel 2.
        /// </summary>
        public static int Sample(int channel, int chunk, int index) => 1000 * channel + 10 * chunk + index;

        /// <summary>
        /// Gives five values that are distinct for each channel and cutout number. For example,
        /// Cutout(2, 1) = { 201, -201, 1, -1, 0 }.
        /// </summary>
        public static int[] Cutout(int channel, int n) => new[] { channel * 100 + n, -channel * 100 - n, n, -n, 0 };

        /// <summary>
        /// The magic can be overridden, so a test can make a file that a Dispatcher expecting Magic
        /// must reject.
        /// </summary>
        public void Write(string magic = Magic)
        {
            // Magic is set in the initializer, before Open and before any header is written.
            var writer = new Writer { Magic = magic };
            writer.Open(File);
            writer.WriteFileHdr(new FileHeader
            {
                MeaName = "60MEA200/30iR-Ti",
                MeaSN = "4711",
                MeaLayout = "8x8",
                DateTicks = new DateTime(2024, 3, 1, 12, 0, 0).Ticks,
                ProgramName = "SolneNor Analyzer",
                ProgramVersion = "2.1.0",
                Guid = new Guid("22222222-0000-0000-0000-000000000001"),
                Comment = "test recording",
            });

            // Every stream and entity is declared here, before any data is written. The order of
            // the Add calls below is the entity order that the writer tests check.
            var hdr = new RecordingHeader { RecordingID = 0, RecordingType = "Continuous", Label = "Rec 0", TimeStamp = 0 };
            hdr.AddAnalogStream(Analog, Guid.Empty, enAnalogSubType.Electrode, "Electrode Raw Data");
            foreach (int ch in Channels)
            {
                hdr.AddAnalogStreamChannel(Analog, NewChannel(ch));
            }
            hdr.AddEventStream(Events, Guid.Empty, enEventSubType.DigitalPort, "Digital Events");
            // Event entity 1 carries a single int info value with each event.
            hdr.AddEventStreamEntity(Events, new InfoEvent { ID = 1, Label = "TTL", RawDataType = enRawDataType.Int });
            // Each spike entity gets one source channel whose ID equals its own, so entity 1
            // points to channel 1 and entity 2 to channel 2.
            hdr.AddTimeStampStream(Spikes, Analog, enTimeStampSubType.NeuralSpike, "Spike Timestamps");
            foreach (int id in SpikeList.Keys)
            {
                var ts = new InfoTimeStamp { ID = id, Label = "Spikes " + id };
                ts.SourceChannels.Add(id, NewChannel(id));
                hdr.AddTimeStampStreamEntity(Spikes, ts);
            }
            hdr.AddSegmentStream(Cutouts, Analog, enSegmentSubType.Spike, "Spike Cutouts");
            // The segment has two source channels, so every WriteSegment call below passes a
            // dictionary keyed 1 and 2.
            var seg = new InfoSegment { ID = 1, Label = "Cutout 1", SegmentType = enSegmentType.Cutout, PreInterval = 200, PostInterval = 300 };
            seg.SourceChannels.Add(1, NewChannel(1));
            seg.SourceChannels.Add(2, NewChannel(2));
            hdr.AddSegmentStreamEntity(Cutouts, seg);
            writer.WriteRecordingHdr(hdr);

            // Data is written chunk by chunk, with all three channels inside each chunk, so chunks
            // of different channels alternate in the file. For chunk 3, ts = 3 * 10 * 100 = 3000
            // µs.
            for (int chunk = 0; chunk < Chunks; chunk++)
            {
                long ts = chunk * ChunkSamples * Tick;
                foreach (int ch in Channels)
                {
                    var data = new int[ChunkSamples];
                    for (int i = 0; i < ChunkSamples; i++)
                    {
                        data[i] = Sample(ch, chunk, i);
                    }
                    // sizeof(int) = 4 is the byte size of each sample.
                    writer.WriteAnalog(Analog, ch, ts, data, sizeof(int));
                }
            }
            foreach (long[] e in EventList)
            {
                // The info value is cast to int and wrapped in a one-element array.
                writer.WriteEvent(Events, 1, e[0], e[1], new[] { (int)e[2] }, sizeof(int));
            }
            // Each spike entity's stamps are split at 2500 µs into two windows. Entity 1 gets 700
            // and 1800 in the first window and 3300 in the second; entity 2 gets 1600 and 4400.
            foreach (var kv in SpikeList)
            {
                var first = new List<TimeStamp>();
                var second = new List<TimeStamp>();
                foreach (long[] s in kv.Value)
                {
                    (s[0] < 2500 ? first : second).Add(new TimeStamp(s[0], (int)s[1]));
                }
                // Both windows are written with their bounds, and the second one ends at Duration.
                writer.WriteTimeStamp(Spikes, kv.Key, 0, 2500, first.ToArray());
                writer.WriteTimeStamp(Spikes, kv.Key, 2500, Duration, second.ToArray());
            }
            for (int n = 0; n < CutoutTimes.Length; n++)
            {
                var data = new Dictionary<int, int[]> { { 1, Cutout(1, n) }, { 2, Cutout(2, n) } };
                // Each cutout carries the data of both source channels and its tag.
                writer.WriteSegment(Cutouts, 1, CutoutTimes[n], data, sizeof(int), CutoutTags[n]);
            }
            // FinishRecording runs after all the data, with the 5000 µs duration, and Close comes
            // last.
            writer.FinishRecording(Duration);
            writer.Close();
        }

        /// <summary>
        /// All channels share the same Tick, so their sample times line up. ReaderTests reads
        /// ConversionFactor back.
        /// </summary>
        private static InfoChannel NewChannel(int id)
        {
            return new InfoChannel
            {
                ID = id,
                Label = "E" + id,
                RawDataType = enRawDataType.Int,
                Tick = Tick,
                Unit = new Unit(enUnit.V, -6),
                ConversionFactor = 59605,
                ElectrodeGroup = 1,
                HighPassFilterType = "Butterworth",
                HighPassFilterOrder = 2,
                HighPassFilterCutOffFrequency = 0.1m,
            };
        }

        /// <summary>
        /// The delete is recursive. An IOException, such as a file still being in use, is swallowed
        /// so cleanup cannot fail a test; other exceptions still propagate.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
