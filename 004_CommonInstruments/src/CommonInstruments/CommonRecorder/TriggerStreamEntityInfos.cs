/*
 * Builds a flat list of trigger choices from info stream events, adding one
 * TriggerStreamEntityInfo per entity in ascending key order. A null event adds nothing. An event
 * without entities adds one entry with a null InfoEvent that stands for the whole stream. The
 * second overload keeps only entities whose GroupID matches.
 */
namespace CommonInstruments.CommonRecorder
{
    using Branelor.DataStream;

    using NorneMex.Core.Instruments.TriggerHandling;
    using System.Collections.Generic;
    using System.Linq;

    public class TriggerStreamEntityInfos
    {
        public List<TriggerStreamEntityInfo> Infos { get; set; }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        public TriggerStreamEntityInfos()
        {
            Infos = new List<TriggerStreamEntityInfo>();
        }

        /// <summary>
        /// Adds the entities of an info stream event
        /// </summary>
        /// <param name="streamInfo"></param>
        /// <param name="ise"></param>
        public void AddInfo(TriggerStreamInfo streamInfo, InfoStreamEvent ise)
        {
            if (ise == null)
            {
                return;
            }

            // This is taken before the loop so every entry knows whether its entity is the event's
            // only one, which decides if DisplayName appends the entity label.
            bool isSingleInfoEvent = ise.Entities.Count == 1;

            // There is no channel
            //
            if (ise.Entities.Count == 0)
            {
                var tsInfo = new TriggerStreamEntityInfo()
                {
                    StreamInfo = streamInfo,
                    InfoEvent = null,
                    IsSingleInfoEvent = true,
                    InfoTriggerStream = ise
                };

                Infos.Add(tsInfo);

                return;
            }

            // Ordering by key keeps the entries of one event in ascending key order in the list.
            foreach (var e in ise.Entities.GetItems().OrderBy(e => e.Key))
            {
                var tsInfo = new TriggerStreamEntityInfo()
                {
                    StreamInfo = streamInfo,
                    InfoEvent = e.Value,
                    InfoTriggerStream = ise,
                    IsSingleInfoEvent = isSingleInfoEvent
                };

                Infos.Add(tsInfo);
            }
        }

        public void AddInfo(TriggerStreamInfo streamInfo, InfoStreamEvent ise, int groupID)
        {
            if (ise == null)
            {
                return;
            }

            // This is counted over all entities, not only the group's: with two entities of which
            // one matches groupID, the single added entry still gets false and shows its label.
            bool isSingleInfoEvent = ise.Entities.Count == 1;

            // There is no channel
            //
            if (ise.Entities.Count == 0)
            {
                // Unlike the loop below, this placeholder is added without checking groupID.
                var tsInfo = new TriggerStreamEntityInfo()
                {
                    StreamInfo = streamInfo,
                    InfoEvent = null,
                    IsSingleInfoEvent = true,
                    InfoTriggerStream = ise
                };

                Infos.Add(tsInfo);

                return;
            }

            foreach (var e in ise.Entities.GetItems().OrderBy(e => e.Key))
            {
                if (e.Value.GroupID == groupID)
                {
                    var tsInfo = new TriggerStreamEntityInfo()
                    {
                        StreamInfo = streamInfo,
                        InfoEvent = e.Value,
                        InfoTriggerStream = ise,
                        IsSingleInfoEvent = isSingleInfoEvent
                    };

                    Infos.Add(tsInfo);
                }
            }
        }
    }
}
