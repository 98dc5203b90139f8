/*
 * Carries the header shared by the stream descriptions: two Guid ids, a stream type and a label,
 * plus the element name and write version that a subclass constructor sets. Subclasses supply
 * Copy, Write and Read and raise EvtEntities through SendEvtEntities. The tick, filter and
 * conversion-factor events fire when their public Send methods are called.
 */
using System;
using System.Xml;

namespace Branelor.DataStream
{
    public abstract class InfoStreamBase
    {
        public class EntitiesEventArgs : EventArgs
        {
            public EntitiesEventArgs(enStreamType type, Guid stream)
            {
                Type = type;
                Stream = stream;
            }

            public enStreamType Type { get; private set; }
            public Guid Stream { get; private set; }
        }

        protected string name = "";
        /// <summary>
        /// Stays -1 unless a subclass constructor sets it; Version returns it.
        /// </summary>
        protected int writeVersion = -1;

        public InfoStreamBase()
        {
            Label = "";
        }

        public abstract InfoStreamBase Copy();
        public abstract void Write(XmlWriter writer);
        public abstract void Read(XmlReader reader);
        public int Version { get { return writeVersion; } }

        public event Action<EntitiesEventArgs> EvtEntities;
        protected void SendEvtEntities()
        {
            // Does nothing when no one has subscribed. The args snapshot StreamType and Stream at
            // the moment of raising.
            EvtEntities?.Invoke(new EntitiesEventArgs(StreamType, Stream));
        }
        public event Action EvtTick;
        public void SendEvtTick()
        {
            EvtTick?.Invoke();
        }
        public event Action EvtFilter;
        public void SendEvtFilter()
        {
            EvtFilter?.Invoke();
        }
        public event Action EvtConversionFactor;
        public void SendEvtConversionFactor()
        {
            EvtConversionFactor?.Invoke();
        }

        public string Name { get { return name; } }
        public Guid Stream { get; set; }
        public enStreamType StreamType { get; set; }
        public Guid SourceStream { get; set; }
        public string Label { get; set; }

        /// <summary>
        /// Leaves name and the write version as the target's constructor set them.
        /// </summary>
        public void Copy(InfoStreamBase info)
        {
            Stream = info.Stream;
            StreamType = info.StreamType;
            SourceStream = info.SourceStream;
            Label = info.Label;
        }
    }
}
