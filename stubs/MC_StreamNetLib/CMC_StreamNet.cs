// Stand-in for the stream classes of MC_StreamNetLib, the vendor's Windows library that reads MC_Rack
// ".mcd" files (no registry serves it), written from this project's callers (LorrevexFileHandler in
// 015_SharedLibraries). No file is ever opened here, so a stream has no channels and no data: its
// first chunk and first event are null ones.

namespace MC_StreamNetLib
{
    /// <summary>
    /// A stream (buffer) of an MC_Rack file.
    /// </summary>
    public class CMC_StreamNet
    {
        /// <summary>
        /// Buffer ID, e.g. "elec0001".
        /// </summary>
        public string GetBufferID()
        {
            return string.Empty;
        }

        /// <summary>
        /// Name of the stream.
        /// </summary>
        public string GetName()
        {
            return string.Empty;
        }

        /// <summary>
        /// Sample rate in Hz.
        /// </summary>
        public int GetSampleRate()
        {
            return 0;
        }

        /// <summary>
        /// Volts per AD step.
        /// </summary>
        public double GetUnitsPerAD()
        {
            return 0.0;
        }

        /// <summary>
        /// AD value of 0 V.
        /// </summary>
        public int GetADZero()
        {
            return 0;
        }

        /// <summary>
        /// Resolution of the AD converter.
        /// </summary>
        public int GetADBits()
        {
            return 0;
        }

        /// <summary>
        /// Number of channels of the stream.
        /// </summary>
        public int GetChannelCount()
        {
            return 0;
        }

        /// <summary>
        /// Channel by index.
        /// </summary>
        public CMC_ChannelNet GetChannel(int index)
        {
            return new CMC_ChannelNet();
        }

        /// <summary>
        /// First data chunk; a null chunk if the stream has none.
        /// </summary>
        public CMC_ChunkNet GetFirstChunk()
        {
            return new CMC_ChunkNet();
        }

        /// <summary>
        /// Chunk after the given one; a null chunk after the last.
        /// </summary>
        public CMC_ChunkNet GetNextChunk(CMC_ChunkNet chunk)
        {
            return new CMC_ChunkNet();
        }

        /// <summary>
        /// Settings of a spike stream.
        /// </summary>
        public CMC_InfoSpikeNet GetInfoSpike()
        {
            return new CMC_InfoSpikeNet();
        }

        /// <summary>
        /// First event of an event or spike stream; a null event if the stream has none.
        /// </summary>
        public CMC_EvtNet GetFirstEvent()
        {
            return new CMC_EvtNet();
        }
    }

    /// <summary>
    /// A channel of a stream.
    /// </summary>
    public class CMC_ChannelNet
    {
        /// <summary>
        /// Hardware ID of the channel.
        /// </summary>
        public int GetHWID()
        {
            return 0;
        }

        /// <summary>
        /// ID of the channel in its stream.
        /// </summary>
        public int GetID()
        {
            return 0;
        }

        /// <summary>
        /// Display name of the channel.
        /// </summary>
        public string GetDecoratedName()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// A chunk of multiplexed 16 bit samples of a stream.
    /// </summary>
    public class CMC_ChunkNet
    {
        /// <summary>
        /// True for the null chunk (no data).
        /// </summary>
        public bool IsNull()
        {
            return true;
        }

        /// <summary>
        /// Size of the chunk in bytes.
        /// </summary>
        public int GetSize()
        {
            return 0;
        }

        /// <summary>
        /// Copies the samples of the chunk into the buffer.
        /// </summary>
        public void ReadData(short[] buffer)
        {
        }

        /// <summary>
        /// Time stamp of the first sample of the chunk.
        /// </summary>
        public CMC_TimeStampNet GetTimeStampFrom()
        {
            return new CMC_TimeStampNet();
        }
    }

    /// <summary>
    /// Settings of a spike stream.
    /// </summary>
    public class CMC_InfoSpikeNet
    {
        /// <summary>
        /// Cutout length before the spike in µs.
        /// </summary>
        public double GetPreTrigger_us()
        {
            return 0.0;
        }

        /// <summary>
        /// Cutout length after the spike in µs.
        /// </summary>
        public double GetPostTrigger_us()
        {
            return 0.0;
        }
    }
}
