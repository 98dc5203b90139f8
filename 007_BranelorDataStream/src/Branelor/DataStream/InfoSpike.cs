/*
 * Describes a spike waveform: a window from PreInterval before to PostInterval after a trigger,
 * sampled every Tick microseconds, with a sample unit and raw data type. WaveformLength derives
 * the sample count from those three timings. Copy produces an independent instance, and Write and
 * Read store the same fields as child elements of an InfoSpike element, in any order on reading.
 */
using System;
using System.Xml;

namespace Branelor.DataStream
{
    public class InfoSpike : InfoBase
    {
        /// <summary>
        /// Pre-trigger time. Unit: µs
        /// </summary>
        public long PreInterval { get; set; }
        /// <summary>
        /// Post-trigger time. Unit: µs
        /// </summary>
        public long PostInterval { get; set; }

        /// <summary>
        /// Time between two samples. Unit: µs
        /// </summary>
        public long Tick { get; set; }
        /// <summary>
        /// Unit of samples. Ex.-6 and V or 0 or counts.
        /// </summary>
        public Unit Unit { get; set; }
        /// <summary>
        /// Not set by the constructor, so until assigned it holds the enum's default value.
        /// </summary>
        public enRawDataType DataType { get; set; }

        public int WaveformLength
        {
            // Integer division truncates the result. For example, Pre 1000, Post 2000 and Tick 50
            // give 3000 / 50 = 60 samples, and Tick 70 would give 42. With the default Tick of -1
            // the result is negative, and a Tick of 0 throws DivideByZeroException.
            get { return (int)((this.PreInterval + this.PostInterval)/this.Tick); }
        }

        public InfoSpike() : base()
        {
            name = "InfoSpike";
            PreInterval = 0;
            PostInterval = 0;
            // A value of -1 marks a sample spacing that has not been set yet.
            Tick = -1;
            Unit = new Unit();
        }

        public InfoSpike Copy()
        {
            InfoSpike info = new InfoSpike();
            info.Copy(this);
            return info;
        }

        /// <summary>
        /// This is an overload rather than an override, so a call through an InfoBase reference
        /// reaches only the base Copy.
        /// </summary>
        public void Copy(InfoSpike info)
        {
            base.Copy(info);
            Tick = info.Tick;
            PreInterval = info.PreInterval;
            PostInterval = info.PostInterval;
            DataType = info.DataType;
            // Gives this instance its own Unit object built from the source's, so the two spikes
            // do not share one reference.
            this.Unit = new Unit(info.Unit);
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteElementString("ID", ID.ToString());
            writer.WriteElementString("GroupID", GroupID.ToString());
            writer.WriteElementString("Label", Label);
            writer.WriteElementString("Tick", Tick.ToString());
            writer.WriteElementString("UnitExponent", this.Unit.Exponent.ToString());
            writer.WriteElementString("UnitType", this.Unit.Type.ToString());
            writer.WriteElementString("DataType", DataType.ToString());
            writer.WriteElementString("PreInterval", PreInterval.ToString());
            writer.WriteElementString("PostInterval", PostInterval.ToString());
            writer.WriteEndElement();
        }

        public override void Read(XmlReader reader)
        {
            // One Read step is expected to land on this object's start element, so the reader must
            // sit just before it.
            reader.Read();
            reader.IsStartElement();
            if (name != reader.Name)
            {
                throw new FieldAccessException("Cannot read " + name);
            }
            string v = reader.GetAttribute("Version");
            if (v != null)
            {
                int version = int.Parse(v);
            }
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name) break;
                // Self-closing elements are skipped, so an empty child leaves the existing value
                // unchanged.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("ID" == reader.Name)
                    {
                        ID = int.Parse(reader.ReadString());
                    }
                    else if ("GroupID" == reader.Name)
                    {
                        GroupID = int.Parse(reader.ReadString());
                    }
                    else if ("Label" == reader.Name)
                    {
                        Label = reader.ReadString();
                    }
                    else if ("Tick" == reader.Name)
                    {
                        Tick = long.Parse(reader.ReadString());
                    }
                    else if ("UnitExponent" == reader.Name)
                    {
                        // The unit is edited in place, relying on the Unit object created in the
                        // constructor.
                        this.Unit.Exponent = int.Parse(reader.ReadString());
                    }
                    else if ("UnitType" == reader.Name)
                    {
                        this.Unit.Type = (enUnit)Enum.Parse(typeof(enUnit), reader.ReadString());
                    }
                    else if ("DataType" == reader.Name)
                    {
                        DataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), reader.ReadString());
                    }
                    else if ("PreInterval" == reader.Name)
                    {
                        PreInterval = long.Parse(reader.ReadString());
                    }
                    else if ("PostInterval" == reader.Name)
                    {
                        PostInterval = long.Parse(reader.ReadString());
                    }
                }
            }
        }
    }
}
