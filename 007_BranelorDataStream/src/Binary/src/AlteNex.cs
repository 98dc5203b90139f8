using Branelor.DataStream;
using System;
using System.IO.Compression;

namespace Branelor.DataStream
{
    public enum enUnit
    {
        NoUnit,
        V,
        s,
        K,
        A,
        Bps,
        g,
        DegreePerSecond
    }

    public enum enStreamType
    {
        Undefined,
        Analog,
        Frame,
        Segment,
        Event,
        TimeStamp,
        Spike
    }

    public enum enAnalogSubType
    {
        Electrode,
        Auxiliary,
        Digital,
        StgWaveform,
        AcquisitionInfo
    }

    public enum enFrameSubType
    {
        Unknown,
        CMosSensor
    }

    public enum enSegmentSubType
    {
        Unknown,
        Spike,
        Sweep,
        Average
    }
    public enum enSegmentType
    {
        Undefined,
        Cutout,
        Average
    }

    public enum enEventSubType
    {
        UserInput,
        DigitalPort,
        DataBased,
        Timer,
        StgSideband,
        ScuStgSideband,
        Feedback,
        Acquisition
    }

    public enum enTimeStampSubType
    {
        NeuralSpike
    }
    public enum enSpikeSubType
    {
        Unknown,
        Single
    }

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
        String
    }

    public enum enDataQueueState
    {
        Started,
        Finished
    }
}
