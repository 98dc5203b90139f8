// Stand-in for the event classes and the time stamp and layout classes of MC_StreamNetLib, the
// vendor's Windows library that reads MC_Rack ".mcd" files (no registry serves it), written from this
// project's callers (LorrevexFileHandler in 015_SharedLibraries). No file is ever opened here: every
// event is a null one and the layout has no channels.

using System;

namespace MC_StreamNetLib
{
    /// <summary>
    /// An event of a stream; iterates over the events of the stream with <see cref="Next"/>.
    /// </summary>
    public class CMC_EvtNet
    {
        /// <summary>
        /// True for the null event (no event).
        /// </summary>
        public bool IsNull()
        {
            return true;
        }

        /// <summary>
        /// Moves to the next event of the stream; false after the last.
        /// </summary>
        public bool Next()
        {
            return false;
        }

        /// <summary>
        /// Time stamp of the event.
        /// </summary>
        public CMC_TimeStampNet GetTimeStamp()
        {
            return new CMC_TimeStampNet();
        }
    }

    /// <summary>
    /// A spike of a spike stream with its cutout.
    /// </summary>
    public class CMC_EvtSpikeNet : CMC_EvtNet
    {
        /// <summary>
        /// Number of samples of the cutout.
        /// </summary>
        public int GetCount()
        {
            return 0;
        }

        /// <summary>
        /// Copies the samples of the cutout into the buffer.
        /// </summary>
        public void GetADDataArray(short[] buffer)
        {
        }

        /// <summary>
        /// Index of the channel of the spike in its stream.
        /// </summary>
        public int GetChannel()
        {
            return 0;
        }
    }

    /// <summary>
    /// A trigger event.
    /// </summary>
    public class CMC_EvtTriggerNet : CMC_EvtNet
    {
        /// <summary>
        /// Trial number of the trigger.
        /// </summary>
        public int GetTrialNumber()
        {
            return 0;
        }

        /// <summary>
        /// Stimulus number of the trigger.
        /// </summary>
        public int GetStimulusNumber()
        {
            return 0;
        }

        /// <summary>
        /// True if trial and stimulus number are set.
        /// </summary>
        public bool HasEventTimeData()
        {
            return false;
        }
    }

    /// <summary>
    /// A time stamp of an MC_Rack file.
    /// </summary>
    public class CMC_TimeStampNet : IDisposable
    {
        /// <summary>
        /// Local time in ticks of 100 ns.
        /// </summary>
        public long GetLocalDateTimeTicks()
        {
            return 0L;
        }

        /// <summary>
        /// Local time.
        /// </summary>
        public DateTime GetLocalDateTime()
        {
            return new DateTime(0L);
        }

        /// <summary>
        /// Releases the time stamp.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Channel layout of an MC_Rack file: MEAs with their electrode, analog and digital channels.
    /// </summary>
    public class CMC_LayoutNet
    {
        /// <summary>
        /// Name of the configured MEA with the given index.
        /// </summary>
        public string GetNameOfConfigMEA(int index)
        {
            return string.Empty;
        }

        /// <summary>
        /// Index of the MEA the hardware channel belongs to.
        /// </summary>
        public int GetMeaNumber(ushort hardwareID)
        {
            return 0;
        }

        /// <summary>
        /// Kind of the MEA the hardware channel belongs to.
        /// </summary>
        public MeaSubTypeNet GetMeaSubType(ushort hardwareID)
        {
            return MeaSubTypeNet.MEA_LINEAR;
        }

        /// <summary>
        /// Hardware IDs of the electrode channels of the MEA.
        /// </summary>
        public int[] GetElectrodeChannelHWIDsForMea(int meaNumber)
        {
            return new int[0];
        }

        /// <summary>
        /// Hardware IDs of the analog channels.
        /// </summary>
        public int[] GetAnalogChannelHWIDs()
        {
            return new int[0];
        }

        /// <summary>
        /// Hardware IDs of the digital channels.
        /// </summary>
        public int[] GetDigitalChannelHWIDs()
        {
            return new int[0];
        }
    }
}
