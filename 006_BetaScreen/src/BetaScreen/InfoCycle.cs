/*
 * Tracks the timed phases of one numbered cycle, at most one per phase kind, and saves or restores
 * them as XML. StartPhase creates a phase on first use and sets its start, FinishPhase sets the
 * end of a phase that was already started, and the two timestamp properties summarise what was
 * recorded. Read expects the layout that Write produces, with the cycle index before the phases.
 */
namespace BetaScreen
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    public partial class InfoCycle
    {
        private const string cXmlTag = "InfoCycle";
        private const int cVersion = 1;

        private readonly Dictionary<InfoPhase.enPhase, InfoPhase> mPhases;

        private int mIndex;

        public int Index
        {
            get => this.mIndex;
            private set => this.mIndex = value;
        }

        /// <summary>
        /// Taken from the ApplyCompound phase only; -1 when that phase has not been started,
        /// whatever other phases exist.
        /// </summary>
        public long TimestampFrom
        {
            get
            {
                if (this.Phases.ContainsKey(InfoPhase.enPhase.ApplyCompound))
                {
                    return this.Phases[InfoPhase.enPhase.ApplyCompound].TimestampFrom;
                }

                return -1;
            }
        }

        /// <summary>
        /// Largest end over all phases, starting from -1: ends 120, -1 and 300 give 300, and no
        /// phases give -1.
        /// </summary>
        public long TimestampTo
        {
            get
            {
                var tsTo = -1L;
                foreach (var ip in this.Phases.Values)
                {
                    if (ip.TimestampTo > tsTo)
                    {
                        tsTo = ip.TimestampTo;
                    }
                }

                return tsTo;
            }
        }

        public IReadOnlyDictionary<InfoPhase.enPhase, InfoPhase> Phases => this.mPhases;

        public InfoCycle(int index)
        {
            this.Index = index;
            this.mPhases = new Dictionary<InfoPhase.enPhase, InfoPhase>();
        }

        /// <summary>
        /// A repeated call keeps the existing InfoPhase and only overwrites its start.
        /// </summary>
        public void StartPhase(InfoPhase.enPhase phase, long startTimestamp)
        {
            if (!this.mPhases.ContainsKey(phase))
            {
                this.mPhases.Add(phase, new InfoPhase(this.Index, phase));
            }

            this.mPhases[phase].TimestampFrom = startTimestamp;
        }

        /// <summary>
        /// Ignored unless the phase was started and the end is not before its start: after
        /// StartPhase(p, 100), FinishPhase(p, 90) does nothing and FinishPhase(p, 150) sets 150.
        /// </summary>
        public void FinishPhase(InfoPhase.enPhase phase, long endTimestamp)
        {
            if (this.mPhases.ContainsKey(phase) && this.mPhases[phase].TimestampFrom <= endTimestamp)
            {
                this.mPhases[phase].TimestampTo = endTimestamp;
            }
        }

        public void Reset()
        {
            this.mPhases.Clear();
        }

        /// <summary>
        /// Order does not matter: both need the same Index and phase count, and each key of this
        /// cycle must have a phase in the other with equal start, end and Type.
        /// </summary>
        public bool Equals(InfoCycle infoCycle)
        {
            if (this.Index != infoCycle.Index || this.Phases.Count != infoCycle.Phases.Count)
            {
                return false;
            }

            foreach (var innerCycle in this.Phases)
            {
                bool isEqualInnerPhase = infoCycle.Phases.ContainsKey(innerCycle.Key);

                if (!isEqualInnerPhase)
                {
                    return false;
                }

                var localInnerPhase = infoCycle.Phases[innerCycle.Key];

                if (localInnerPhase == null && innerCycle.Value == null)
                {
                    continue;
                }

                if (infoCycle.Phases[innerCycle.Key].TimestampFrom != innerCycle.Value.TimestampFrom)
                {
                    return false;
                }

                if (infoCycle.Phases[innerCycle.Key].TimestampTo != innerCycle.Value.TimestampTo)
                {
                    return false;
                }

                if (infoCycle.Phases[innerCycle.Key].Type != innerCycle.Value.Type)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds new InfoPhase instances through InfoPhase.DeepCopy rather than sharing the phases
        /// of other.
        /// </summary>
        public void DeepCopy(InfoCycle other)
        {
            this.Index = other.Index;
            this.mPhases.Clear();
            foreach (var ip in other.Phases)
            {
                var dp = new InfoPhase(ip.Value.CycleIndex, ip.Value.Type);
                dp.DeepCopy(ip.Value);
                this.mPhases.Add(ip.Key, dp);
            }
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(cXmlTag);
            writer.WriteAttributeString(cVersionAttributeTag, cVersion.ToString());
            writer.WriteElementString(cXmlTagCycleIndex, this.Index.ToString());
            writer.WriteStartElement(cXmlTagIPhases);
            // The count attribute tells Read how many phase elements to consume.
            writer.WriteAttributeString(cXmlTagNumberOfIPhases, this.Phases.Count.ToString());
            foreach (var cycle in this.Phases.Values)
            {
                cycle.Write(writer);
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            reader.Read();
            // Moves to the first content node, skipping whitespace or comments, so the tag check
            // sees the cycle element itself.
            reader.IsStartElement();
            if (cXmlTag != reader.Name)
            {
                throw new FieldAccessException("Upexpected XML tag!");
            }

            int xmlVersion = int.Parse(reader.GetAttribute(cVersionAttributeTag));
            // ReadElementContentAsInt leaves the reader on the node after the element, so advanced
            // skips the next Read to avoid passing over a sibling.
            var advanced = false;
            while (advanced || reader.Read())
            {
                advanced = false;
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == cXmlTag)
                {
                    break;
                }

                // Empty elements and other node kinds are passed over; unknown elements are
                // entered by the next Read.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if (cXmlTagCycleIndex == reader.Name)
                    {
                        this.Index = reader.ReadElementContentAsInt();
                        advanced = true;
                    }
                    else if (cXmlTagIPhases == reader.Name)
                    {
                        this.mPhases.Clear();
                        var numCycles = int.Parse(reader.GetAttribute(cXmlTagNumberOfIPhases));
                        var cnt = 0;
                        while (cnt < numCycles)
                        {
                            // Built with the Index read so far, so the index element must come
                            // before the phases; the key is the Type the phase holds after its
                            // Read, and two phases of one Type make Dictionary.Add throw.
                            var iPhase = new InfoPhase(this.Index, InfoPhase.enPhase.Undefined);

                            iPhase.Read(reader);
                            this.mPhases.Add(iPhase.Type, iPhase);
                            cnt++;
                        }
                    }
                }
            }
        }
    }
}
