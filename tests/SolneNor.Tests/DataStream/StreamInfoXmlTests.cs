/*
 * Checks that each InfoStream description survives a write, read and rewrite through XML and a
 * Copy unchanged, that an InfoFrame selects sensors by its bounds and spacing, and that Read
 * refuses an element of another stream type.
 */
using System;
using System.IO;
using System.Xml;
using Branelor.DataStream;
using Xunit;

namespace SolneNor.Tests.DataStream
{
    public class StreamInfoXmlTests
    {
        private static string ToXml(InfoStreamBase info)
        {
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text))
                info.Write(writer);
            return text.ToString();
        }

        /// <summary>
        /// Equality is judged on the rewritten XML text, so any field that Write emits but Read or
        /// Copy drops makes the strings differ.
        /// </summary>
        private static void AssertRoundTripsAndCopies(InfoStreamBase info, InfoStreamBase empty)
        {
            string xml = ToXml(info);
            // Whitespace is ignored so that Read sees only elements, as it would when reading the
            // writer's own output.
            using (var reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { IgnoreWhitespace = true }))
                empty.Read(reader);

            Assert.Equal(xml, ToXml(empty));
            Assert.Equal(xml, ToXml(info.Copy()));
        }

        private static InfoChannel Channel(int id)
        {
            return new InfoChannel { ID = id, GroupID = 2, Label = "E" + id, Tick = 100, ADZero = 512, ConversionFactor = 59605, RawDataType = enRawDataType.Int, Unit = new Unit(enUnit.V, -12) };
        }

        [Fact]
        public void StreamDescriptionsRoundTripThroughXmlAndCopy()
        {
            var analog = new InfoStreamAnalog { Stream = Guid.NewGuid(), StreamType = enStreamType.Analog, Label = "Electrode Raw Data", DataSubType = enAnalogSubType.Electrode };
            analog.Entities.Add(Channel(1));
            analog.Entities.Add(Channel(2));
            AssertRoundTripsAndCopies(analog, new InfoStreamAnalog());

            var events = new InfoStreamEvent { Stream = Guid.NewGuid(), StreamType = enStreamType.Event, Label = "Digital Events" };
            var infoEvent = new InfoEvent { ID = 3, GroupID = 1, Label = "Bit 0", RawDataType = enRawDataType.Long };
            // The source channel is a full InfoChannel nested in the event, so it has to
            // round-trip as well.
            infoEvent.SourceChannels.Add(1, Channel(1));
            events.Entities.Add(infoEvent);
            AssertRoundTripsAndCopies(events, new InfoStreamEvent());

            var segments = new InfoStreamSegment { Stream = Guid.NewGuid(), StreamType = enStreamType.Segment, DataSubType = enSegmentSubType.Spike };
            var segment = new InfoSegment { ID = 4, Label = "Sweep", PreInterval = 1000, PostInterval = 2000, SegmentType = enSegmentType.Cutout };
            segment.SourceChannels.Add(2, Channel(2));
            segments.Entities.Add(segment);
            // This segment is sourced from a frame instead of channels, so both source kinds are
            // covered in one stream.
            var frameSegment = new InfoSegment { ID = 5, SourceFrame = new InfoFrame { ID = 6, Frame = new Frame(0, 0, 1, 1) } };
            frameSegment.SegmentCount = 6;
            segments.Entities.Add(frameSegment);
            AssertRoundTripsAndCopies(segments, new InfoStreamSegment());

            var timeStamps = new InfoStreamTimeStamp { Stream = Guid.NewGuid(), StreamType = enStreamType.TimeStamp, DataSubType = enTimeStampSubType.NeuralSpike };
            var timeStamp = new InfoTimeStamp { ID = 7, Label = "Spikes E1" };
            timeStamp.SourceChannels.Add(1, Channel(1));
            timeStamps.Entities.Add(timeStamp);
            AssertRoundTripsAndCopies(timeStamps, new InfoStreamTimeStamp());

            var spikes = new InfoStreamSpike { Stream = Guid.NewGuid(), StreamType = enStreamType.Spike, DataSubType = enSpikeSubType.Single };
            spikes.Entities.Add(new InfoSpike { ID = 8, GroupID = 3, Label = "Spike E1", Tick = 40, PreInterval = 1000, PostInterval = 2000, DataType = enRawDataType.Short });
            AssertRoundTripsAndCopies(spikes, new InfoStreamSpike());

            var frames = new InfoStreamFrame { Stream = Guid.NewGuid(), StreamType = enStreamType.Frame, DataSubType = enFrameSubType.CMosSensor };
            var frame = new InfoFrame { ID = 9, Tick = 50, Frame = new Frame(2, 3, 4, 4), HighPassFilterCutOffFrequency = 1.5m };
            // A per-sensor conversion factor at sensor (3, 4) is part of what must be written and
            // read back.
            frame.SetSensorConversionFactor(3, 4, 7);
            frames.Entities.Add(frame);
            AssertRoundTripsAndCopies(frames, new InfoStreamFrame());
        }

        [Fact]
        public void FrameSelectsSensorsInsideItsBounds()
        {
            var frame = new InfoFrame { Frame = new Frame(2, 3, 4, 4), SensorSpacing = 2 };

            // Bounds 2 to 4 and 3 to 4 are inclusive, so the width is 3 and the height is 2.
            Assert.Equal(3, frame.Frame.Width);
            Assert.Equal(2, frame.Frame.Height);
            Assert.True(frame.IsSelected(4, 3));
            // With spacing 2, x = 3 lies inside the bounds but off the sensor grid, and the test
            // expects it to be unselected.
            Assert.False(frame.IsSelected(3, 3));
            // No factor was set, and x = 5 lies past the bounds, so 0 is expected.
            Assert.Equal(0, frame.GetSensorConversionFactor(5, 3));
        }

        [Fact]
        public void ReadingAnotherElementIsRefused()
        {
            string xml = "<InfoStreamEvent Version=\"1\"></InfoStreamEvent>";
            using (var reader = XmlReader.Create(new StringReader(xml)))
                Assert.Throws<FieldAccessException>(() => new InfoStreamAnalog().Read(reader));
        }
    }
}
