/*
 * Describes one stream stored in a data file through up to four stream ids and the instrument that
 * produced it. From the ids it derives an icon index for the chart explorer and an identity for
 * equality and hashing. All three look at the ids in a fixed order: StreamID first, then the
 * cutouts id, then the timestamps id. Two infos whose leading non-null id matches therefore count
 * as equal, whatever their other fields hold.
 */
using System;
using NorneMex.Core.Streams;

namespace GalteLio.Persistence
{
    /// <summary>
    /// information about stream in data file
    /// </summary>
    public class FileStreamInfo
    {
        /// <summary>
        /// Primary id. When it is set, it alone decides Equals and GetHashCode, and it decides the
        /// icon unless a sweeps id is also set.
        /// </summary>
        public StreamID StreamID { get; set; }

        public StreamID StreamIDCutouts { get; set; }

        public StreamID StreamIDTimestamps { get; set; }

        /// <summary>
        /// The sweeps id plays no part in Equals or GetHashCode, only in the icon choice.
        /// </summary>
        public StreamID StreamIDSweeps { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// image index for standard image list in chart explorer
        /// </summary>
        public int StreamSubTypeImageIndex
        {
            get
            {
                // Stays Undefiend, and so maps to -1, when none of the four ids is set.
                var streamDataType = EnStreamSpecificType.Undefiend;
                if (this.StreamID != null)
                {
                    streamDataType = this.StreamID.SpecificType;
                }
                else if (this.StreamIDCutouts != null)
                {
                    streamDataType = this.StreamIDCutouts.SpecificType;
                }
                else if (this.StreamIDTimestamps != null)
                {
                    streamDataType = this.StreamIDTimestamps.SpecificType;
                }
                // This is a separate if, not an else-if, so a non-null sweeps id overrides
                // whatever type the other three ids gave.
                if (this.StreamIDSweeps != null)
                {
                    streamDataType = this.StreamIDSweeps.SpecificType;
                }

                // missing stream subtype icons: DACq, QualityData
                switch (streamDataType)
                {
                    case EnStreamSpecificType.Undefiend:
                    case EnStreamSpecificType.EventStore:
                    {
                        return -1; // do not show icon on event stores
                    }
                    case EnStreamSpecificType.ElectrodeData_Trace:
                    {
                        return 0;
                    }
                    case EnStreamSpecificType.ElectrodeData_Trace_Downsampled:
                    {
                        return 1;
                    }
                    case EnStreamSpecificType.RawData:
                    case EnStreamSpecificType.TriggeredRawData:
                    {
                        return 2;
                    }
                    case EnStreamSpecificType.TrendData:
                        return 3;

                    case EnStreamSpecificType.SpikeTimestamp:
                        return 4;
                    case EnStreamSpecificType.SpikeCutout:
                    case EnStreamSpecificType.ElectrodeData_SourceStream_Copy:
                        return 5;

                    case EnStreamSpecificType.SourceStreamSpecific_electrode_Filtered:
                    {
                        return 6;
                    }
                    // These types also return -1, so no icon is shown; any enum value not listed
                    // falls to default and throws ArgumentOutOfRangeException.
                    case EnStreamSpecificType.DACq:
                    case EnStreamSpecificType.QualityData:
                    case EnStreamSpecificType.DataStreamType_Videolystore:
                        return -1;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Neither source instrument field takes part in Equals or GetHashCode.
        /// </summary>
        public Guid SourceInstrumentGuid { set; get; }

        public int SourceInstrumentInstance { set; get; }

        public override bool Equals(object obj)
        {
            // Only this instance's first non-null id is compared, against the same slot of other;
            // for example, once this.StreamID is set, differing cutouts ids are ignored.
            if (obj is FileStreamInfo other)
            {
                if (this.StreamID != null)
                {
                    return this.StreamID.Equals(other.StreamID);
                }
                else if (this.StreamIDCutouts != null)
                {
                    return this.StreamIDCutouts.Equals(other.StreamIDCutouts);
                }
                else if (this.StreamIDTimestamps != null)
                {
                    return this.StreamIDTimestamps.Equals(other.StreamIDTimestamps);
                }
            }
            // Reached for any argument that is not a FileStreamInfo, and whenever this instance
            // has none of the three ids set.
            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Uses the same id order as Equals, so instances that compare equal also hash
                // alike.
                if (this.StreamID != null)
                {
                    return this.StreamID.GetHashCode();
                }
                else if (this.StreamIDCutouts != null)
                {
                    return this.StreamIDCutouts.GetHashCode();
                }
                else if (this.StreamIDTimestamps != null)
                {
                    return this.StreamIDTimestamps.GetHashCode();
                }
                // When all three ids are null the hash is the constant 0.
                return 0;
            }
        }
    }
}
