/*
 * Describes how data is cut into segments around a trigger: pre and post intervals, a segment
 * type, and a source that is either a set of channels or a single frame. SegmentCount depends on
 * which source is present. With a SourceFrame it is a stored value; without one it equals the
 * number of source channels. Write always emits the channel block, and emits a SourceFrames block
 * only when a frame is set. Read recreates the frame on demand when it meets that block.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Branelor.DataStream
{
    public class InfoSegment : InfoBase
    {
        /// <summary>
        /// Storage behind SegmentCount. It is only reported while SourceFrame is set, and the
        /// public setter ignores values when there is no frame.
        /// </summary>
        private int segmentCount = 1;

        public long PreInterval { get; set; }
        public long PostInterval { get; set; }
        public enSegmentType SegmentType { get; set; }
        public Dictionary<int, InfoChannel> SourceChannels { get; set; }
        public InfoFrame SourceFrame { get; set; }

        /// <summary>
        /// If the source is a frame, the SegementCount is the number of times the selected sensors, channels or events are segmented.
        /// If the source is not a frame, the SegementCount is equal to the number of SourceChannels.
        /// </summary>
        public int SegmentCount { get { return SourceFrame != null ? segmentCount : SourceChannels.Count; } set { if (SourceFrame != null) segmentCount = value; } }

        public InfoSegment() : base()
        {
            writeVersion = 4;
            name = "InfoSegment";
            // A value of -1 marks an interval that has not been set.
            PreInterval = -1;
            PostInterval = -1;
            SegmentType = enSegmentType.Undefined;
            SourceChannels = new Dictionary<int, InfoChannel>();
            SourceFrame = null;
        }

        /// <summary>
        /// This is an overload rather than an override, so a call through an InfoBase reference
        /// reaches the base Copy and skips the fields below.
        /// </summary>
        public void Copy(InfoSegment info)
        {
            base.Copy(info);
            PreInterval = info.PreInterval;
            PostInterval = info.PostInterval;
            SegmentType = info.SegmentType;
            // Copies the backing field directly, so the stored count carries over even when the
            // source has no frame.
            segmentCount = info.segmentCount;
            SourceChannels.Clear();
            foreach (int key in info.SourceChannels.Keys)
            {
                InfoChannel IC = new InfoChannel();
                IC.Copy(info.SourceChannels[key]);
                SourceChannels.Add(key, IC);
            }
            // When the source has no frame, this instance's current SourceFrame is kept as it is;
            // a present frame is duplicated through InfoFrame.Copy.
            if (info.SourceFrame != null)
            {
                SourceFrame = info.SourceFrame.Copy();
            }
        }
        public InfoSegment Copy()
        {
            InfoSegment info = new InfoSegment();
            info.Copy(this);
            return info;
        }

        public override void Write(XmlWriter writer)
        {
            
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteElementString("ID", ID.ToString());
            writer.WriteElementString("GroupID", GroupID.ToString());
            writer.WriteElementString("Label", Label);
            writer.WriteElementString("PreInterval", PreInterval.ToString());
            writer.WriteElementString("PostInterval", PostInterval.ToString());
            writer.WriteElementString("SegmentType", SegmentType.ToString());
            // Writes the computed value: the stored count when a frame exists, otherwise the
            // channel count.
            writer.WriteElementString("SegmentCount", SegmentCount.ToString());
            writer.WriteStartElement("SourceChannels");
            writer.WriteAttributeString("Count", SourceChannels.Count.ToString());
            foreach (InfoChannel IC in SourceChannels.Values)
            {
                IC.Write(writer);
            }
            writer.WriteEndElement();
            if (SourceFrame != null)
            {
                // The frame is wrapped in a SourceFrames element whose Count is always 1. Read
                // ignores this attribute and reads one frame.
                writer.WriteStartElement("SourceFrames");
                writer.WriteAttributeString("Count", "1");
                SourceFrame.Write(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public override void Read(XmlReader reader)
        {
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
                // in place.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                { 
                    if ("ID" == reader.Name) ID = int.Parse(reader.ReadString());
                    else if ("GroupID" == reader.Name)
                    {
                        GroupID = int.Parse(reader.ReadString());
                    }
                    else if ("Label" == reader.Name)
                    {
                        Label = reader.ReadString();
                    }
                    else if ("PreInterval" == reader.Name)
                    {
                        PreInterval = long.Parse(reader.ReadString());
                    }
                    else if ("PostInterval" == reader.Name)
                    {
                        PostInterval = long.Parse(reader.ReadString());
                    }
                    else if ("SegmentType" == reader.Name)
                    {
                        SegmentType = (enSegmentType)Enum.Parse(typeof(enSegmentType), reader.ReadString());
                    }
                    else if ("SegmentCount" == reader.Name)
                    {
                        // Assigns the field rather than the property, so the value is kept even
                        // before any SourceFrames element has created a frame.
                        segmentCount = int.Parse(reader.ReadString());
                    }
                    else if ("SourceChannels" == reader.Name)
                    {
                        SourceChannels.Clear();
                        int count = int.Parse(reader.GetAttribute("Count"));
                        for (int c = 0; c < count; c++)
                        {
                            InfoChannel IC = new InfoChannel();
                            IC.Read(reader);
                            // Entries are keyed by each channel's own ID; a repeated ID makes
                            // Dictionary.Add throw ArgumentException.
                            SourceChannels.Add(IC.ID, IC);
                        }
                    }
                    else if ("SourceFrames" == reader.Name)
                    {
                        // An existing frame is reused and overwritten by InfoFrame.Read. Its first
                        // Read step moves from the SourceFrames element onto the InfoFrame
                        // element.
                        if (SourceFrame == null)
                        {
                            SourceFrame = new InfoFrame();
                        }
                        SourceFrame.Read(reader);
                    }
                }
            }
        }
    }
}
