/*
 * Defines enumerations for measurement units, stream kinds, per-kind subtypes, raw element types
 * and queue state, several of which give extra names to existing members.
 */
using Branelor.DataStream;
using System;
using System.IO.Compression;

namespace Branelor.DataStream
{
    /// <summary>
    /// Members take implicit values from 0, so a default enUnit is NoUnit; Volt and sec share the
    /// values of V and s, so either name compares and casts the same.
    /// </summary>
    public enum enUnit
    {
        NoUnit,
        V,
        s,
        K,
        A,
        Bps,
        g,
        DegreePerSecond,
        AmpereRMS,
        Unknown,
        Volt = V,
        sec = s
    }

    /// <summary>
    /// Every name from Events onward is an alias; for example, SnippetStream and SegmentStream both
    /// equal Segment, which is 3, so a switch can use only one name per value.
    /// </summary>
    public enum enStreamType
    {
        Undefined,
        Analog,
        Frame,
        Segment,
        Event,
        TimeStamp,
        Spike,
        Common,
        Events = Event,
        SnippetStream = Segment,
        Sampled = Analog,
        AnalogStream = Analog,
        FrameStream = Frame,
        EventStream = Event,
        TimestampStream = TimeStamp,
        SegmentStream = Segment
    }

    /// <summary>
    /// With no Undefined member, a default enAnalogSubType is Electrode, value 0.
    /// </summary>
    public enum enAnalogSubType
    {
        Electrode,
        Auxiliary,
        Digital,
        StgWaveform,
        AcquisitionInfo,
        Voltage
    }

    public enum enFrameSubType
    {
        Unknown,
        CMosSensor,
        Raw
    }

    public enum enSegmentSubType
    {
        Unknown,
        Spike,
        Sweep,
        Average,
        Integer
    }
    public enum enSegmentType
    {
        Undefined,
        Cutout,
        Average,
        Segment,
        Spike
    }

    /// <summary>
    /// A default value is UserInput (0); Digital, DigitalBit and TTL are distinct values, not
    /// aliases.
    /// </summary>
    public enum enEventSubType
    {
        UserInput,
        DigitalPort,
        DataBased,
        Timer,
        StgSideband,
        ScuStgSideband,
        Feedback,
        Acquisition,
        Key,
        Scalar,
        Marker,
        Both,
        Pulse,
        Code,
        Running,
        Digital,
        DigitalBit,
        TTL,
        Automatic,
        Manual
    }

    public enum enTimeStampSubType
    {
        NeuralSpike,
        Spike,
        Integer
    }
    public enum enSpikeSubType
    {
        Unknown,
        Single
    }

    /// <summary>
    /// Undefined is 0; Int32 and RAW_INT32 both equal Int, which is 3, while RAW_INT16 and
    /// RAW_UINT16 equal Short and UShort.
    /// </summary>
    public enum enRawDataType
    {
        Undefined,
        SByte,
        Short,
        Int,
        Long,
        Byte,
        UShort,
        UInt,
        ULong,
        Single,
        Double,
        String,
        RAW_INT16 = Short,
        RAW_INT32 = Int,
        RAW_UINT16 = UShort,
        Int32 = Int
    }

    /// <summary>
    /// Started is 0, so an unset state reads as Started rather than Finished.
    /// </summary>
    public enum enDataQueueState
    {
        Started,
        Finished
    }
}
