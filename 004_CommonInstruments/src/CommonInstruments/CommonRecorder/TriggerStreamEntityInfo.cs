/*
 * Pairs one trigger stream with one entity of its info stream event and builds the label shown for
 * that choice.
 */
namespace CommonInstruments.CommonRecorder
{
    using Branelor.DataStream;
    using NorneMex.Core.Streams;
    using NorneMex.Core.Instruments.TriggerHandling;

    public class TriggerStreamEntityInfo
    {
        public StreamID StreamID { get; set; }

        public TriggerStreamInfo StreamInfo { get; set; }

        public InfoStreamEvent InfoTriggerStream { get; set; }

        public InfoEvent InfoEvent { get; set; }

        public bool IsSingleInfoEvent { get; set; }

        public string DisplayName
        {
            get
            {
                string displayName = string.Format("{0} ({1})", StreamInfo.TriggerStreamID.Name, StreamInfo.SourceInstrumentID.Instance);

                // AddInfo sets this flag whenever InfoEvent is null, so Label is read only when an
                // entity exists; a stream with several entities gets the entity label appended
                // after a colon.
                if (IsSingleInfoEvent)
                {
                    return displayName;
                }

                return displayName + ": " + InfoEvent.Label;
            }
        }
    }
}
