/*
 * Describes one data stream attached to a port: its identity, info stream, channel state map,
 * electrode layout, device and origin port. Instances come from the constructors or from
 * CopyForNewPort, which derives an input port's settings from the output port it is connecting to.
 * Write and Read persist the settings as a fixed sequence of XML fragments (info stream, StreamID,
 * ChannelStateMap, optional MeaLayout, OriginPortID), so both must keep the same order.
 * GetMeaLayout picks a layout from a list of settings by stream kind priority. YAXLib attributes
 * decide which properties its serializer keeps.
 */
namespace NorneMex.Core.Streams
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;

    using Instruments.Accessories;
    using Instruments.Contracts;
    using Branelor.MeaConfigurations;
    using Ports;


    using Branelor.DataStream;
    using Branelor.DeviceTools;
    using CaldaNor;

    using YAXLib;

    public class StreamSettings
    {
        /// <summary>
        /// This is something important, a version 
        /// Always use SetVersion instead of setting it manually
        /// </summary>
        [YAXAttributeForClass]
        public int Version { get; protected set; }

        public InfoStreamBase InfoStream { get; set; }

        public StreamID StreamID { get; set; }

        [YAXDontSerialize]
        public MeaLayout MeaLayout { get; set; }
        [YAXDontSerialize]
        public DeviceID DeviceID { get; set; }
        [YAXDontSerialize]
        public bool CascadedMeaLayout { get; set; }

        /// <summary>
        /// The meaLayout to be used to display the data
        /// </summary>
        [YAXDontSerialize]
        public MeaLayout DisplayMeaLayout { get; set; }

        public ChannelStateMap ChannelStateMap { get; set; }

        [YAXDontSerialize]
        public int SelectedArrayIndex { get; set; }

        [YAXDontSerialize]
        public bool DoesNotSendProgress { get; set; }

        [YAXDontSerialize]
        public Port OwnPort { get; private set; }
        /// <summary>
        /// Serialized and written by WriteWithoutStartElement; stays null when the cascaded-layout
        /// constructor is used.
        /// </summary>
        public PortID OriginPortID { get; private set; }

        /// <summary>
        /// Chains to the parameterless constructor so Version is 2; OriginPortID is left unset.
        /// </summary>
        public StreamSettings(
            EnStreamType streamType,
            EnStreamSpecificType specificType,
            string name,
            bool cascadedMeaLayout)
            : this()
        {
            this.CascadedMeaLayout = cascadedMeaLayout;
            this.StreamID = new StreamID(streamType, specificType, name);
        }

        public StreamSettings()
        {
            this.Version = 2;
        }

        /// <summary>
        /// Used for processed data ports, it specifies a mandatory origin port
        /// </summary>
        public StreamSettings(
            EnStreamType streamType,
            EnStreamSpecificType specificType,
            string name,
            PortID originPortID)
            : this()
        {
            // CascadedMeaLayout keeps its default false with this constructor.
            this.StreamID = new StreamID(streamType, specificType, name);
            this.OriginPortID = originPortID;
        }


        public void SetVersion(int v)
        {
            this.Version = v;
        }

        public void SetOwnPort(Port p)
        {
            this.OwnPort = p;
        }

        /// <summary>
        /// Stores only the port's ID, so the origin survives serialization while OwnPort, marked
        /// YAXDontSerialize, does not.
        /// </summary>
        public void SetOriginPort(Port p)
        {
            this.OriginPortID = p.ID;
        }

        /// <summary>
        /// Returns a StreamSettings for a new port by copying the items from this StreamSettings (passed as the parameter original). 
        /// </summary>
        /// <param name="dataInPort">the dataInPort for which to create the StreamSettings</param>
        /// <param name="outPort">the outPort to whose stream settings the new port will be conneceted</param>
        /// <param name="inInstrument">the dataInPort's instrument</param>
        /// <param name="outPortStreamSettings">the StreamSettings of the outPort to be connected</param>
        public virtual StreamSettings CopyForNewPort(
            InputPort dataInPort,
            DataOutPort outPort,
            ISolnenorSuiteInstrument inInstrument,
            StreamSettings outPortStreamSettings)
        {
            // The new settings take type, specific type and name from the out port's settings and
            // record outPort as their origin.
            StreamSettings newStreamSettings = new StreamSettings(outPortStreamSettings.StreamID.StreamType,
                                  outPortStreamSettings.StreamID.SpecificType,
                                  outPortStreamSettings.StreamID.Name,
                                  outPort.ID);
            newStreamSettings.CascadedMeaLayout = outPortStreamSettings.CascadedMeaLayout;
            // Guid and source instrument come from outPort.OutPortStreamSettings, while the other
            // fields come from the outPortStreamSettings argument.
            newStreamSettings.StreamID.Guid = outPort.OutPortStreamSettings.StreamID.Guid;
            newStreamSettings.StreamID.SetSourceInstrument(outPort.OutPortStreamSettings.StreamID.SourceInstrumentID.Copy());
            // MeaLayout is assigned directly, without a Copy call.
            newStreamSettings.MeaLayout = outPortStreamSettings.MeaLayout;
            // DeviceID is taken from this instance, not from the out port's settings, and only
            // when it is set.
            if (this.DeviceID != null)
            {
                newStreamSettings.DeviceID = new DeviceID(this.DeviceID);
            }

            // A null channel map stays null; InfoStream below is copied without such a check, so
            // the out port's settings must carry one.
            newStreamSettings.ChannelStateMap = outPortStreamSettings.ChannelStateMap?.Copy();


            newStreamSettings.SelectedArrayIndex = outPortStreamSettings.SelectedArrayIndex;


            newStreamSettings.InfoStream = outPortStreamSettings.InfoStream.Copy();
            return newStreamSettings;
        }

        public string ToDebugString()
        {
            string s = $"StreamSettings:\n{this.StreamID.ToDebugString()}\n";
            return s;
        }

        public virtual void Write(XmlWriter writer)
        {
            writer.WriteStartElement("StreamSettings");
            this.WriteWithoutStartElement(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes fragments in the order ReadWithoutStartElement parses them; the info stream
        /// element is named after InfoStream.Name, which the reader uses to pick the concrete type.
        /// </summary>
        public void WriteWithoutStartElement(XmlWriter writer)
        {
            writer.WriteStartElement(this.InfoStream.Name);
            this.InfoStream.Write(writer);
            writer.WriteEndElement();

            string s = StreamID.GetXmlString();
            writer.WriteRaw(s);

            // A null map is written as an empty one, so the reader always finds a ChannelStateMap
            // fragment here.
            s = (this.ChannelStateMap ?? new ChannelStateMap()).GetXmlString();
            writer.WriteRaw(s);

            // The layout fragment is left out when null, so the next fragment is the PortID.
            if (MeaLayout != null)
            {
                s = MeaLayout.GetXmlString();
                writer.WriteRaw(s);
            }


            s = this.OriginPortID.GetXmlString();
            writer.WriteRaw(s);
        }

        public virtual ResultTuple Read(XmlReader reader)
        {
            // The closing StreamSettings tag is consumed only on success, so after a failure the
            // reader stays inside the element.
            reader.ReadStartElement("StreamSettings");

            ResultTuple result = this.ReadWithoutStartElement(reader);
            if (result.IsOK())
            {
                reader.ReadEndElement();
            }

            return result;
        }

        public ResultTuple ReadWithoutStartElement(XmlReader reader)
        {
            // The reader must sit on the info stream element; its name selects the concrete
            // InfoStream type, for example InfoStreamEvent creates an InfoStreamEvent.
            if (reader.NodeType != XmlNodeType.Element)
                return ResultTuple.CreateFailTuple("Cannot read " + reader.Name);

            if (reader.Name == "InfoStreamAnalog")
                InfoStream = new InfoStreamAnalog();
            else if (reader.Name == "InfoStreamEvent")
                InfoStream = new InfoStreamEvent();
            else if (reader.Name == "InfoStreamSegment")
                InfoStream = new InfoStreamSegment();
            else if (reader.Name == "InfoStreamTimeStamp")
                InfoStream = new InfoStreamTimeStamp();
            // Two end tags are consumed after InfoStream.Read and before the StreamID fragment,
            // which relies on where InfoStream.Read leaves the reader.
            this.InfoStream.Read(reader);
            reader.ReadEndElement();
            reader.ReadEndElement();

            // Each ReadOuterXml takes one whole element and moves past it, so the fragments are
            // parsed strictly in write order.
            string s = reader.ReadOuterXml();
            StreamID streamID;
            var result = NorneMex.Core.Streams.StreamID.FromXmlString(s, out streamID);
            if (!result.IsOK())
                return result;
            this.StreamID = streamID;

            // Every message after streamID exists in version 2 without a beginning and ending tag
            s = reader.ReadOuterXml();
            ChannelStateMap cs;
            result = ChannelStateMap.FromXmlString(s, out cs);
            if (!result.IsOK())
                return result;
            this.ChannelStateMap = cs;

            s = reader.ReadOuterXml();

            bool versionOnePortId = false;
            // Keeps the fragment just read, since ReadOuterXml cannot be undone if it turns out to
            // be the PortID.
            string back = s;
            MeaLayout meaLayout;
            result = MeaLayout.FromXmlString(s, out meaLayout);
            // this should be fine because of how the streaming system works at the moment (there will be a port ID after the MeaLayout in the worst case)
            if (!result.IsOK())
            {
                // Example: a version 1 stream written without a layout yields a string starting
                // with <PortID> here; the flag makes the next step parse this same string as the
                // PortID instead of reading another fragment.
                if (s.StartsWith("<PortID>") && this.Version == 1)
                {
                    // This happens when the versions gets 1 bumped
                    versionOnePortId = true;
                }
                else
                {
                    return result;
                }
            }
            this.MeaLayout = meaLayout;

            if (!versionOnePortId)
                s = reader.ReadOuterXml();
            else
                s = back;

            PortID portId;
            result = PortID.FromXmlString(s, out portId);
            if (!result.IsOK())
            {
                return result;
            }
            this.OriginPortID = portId;

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Searches three priority tiers and returns the MeaLayout of the first stream, in list
        /// order, within the highest tier that has a match. Example: for settings [ImpedanceData,
        /// RawSignals] the RawSignals layout comes back, because electrode signal types are checked
        /// first. An empty list, or one with none of these types, gives null; a matching stream
        /// whose layout is null also gives null without checking later tiers.
        /// </summary>
        public static MeaLayout GetMeaLayout(List<StreamSettings> streamSettingsList)
        {
            IEnumerable<StreamSettings> electrodeStreamSettings =
                from stream in streamSettingsList
                where stream.StreamID.SpecificType == EnStreamSpecificType.FilteredSignals ||
                      stream.StreamID.SpecificType == EnStreamSpecificType.RawSignals ||
                      stream.StreamID.SpecificType == EnStreamSpecificType.SpikeCutouts ||
                      stream.StreamID.SpecificType == EnStreamSpecificType.SpikeTimestamps ||
                      stream.StreamID.SpecificType == EnStreamSpecificType.ConstantSweeps
                select stream;

            if (electrodeStreamSettings.Any())
            {
                return electrodeStreamSettings.First().MeaLayout;
            }

            // Second tier: cross-channel data only, checked only when no electrode signal stream
            // is present.
            electrodeStreamSettings =
                from stream in streamSettingsList
                where stream.StreamID.SpecificType == EnStreamSpecificType.CrossChannelData
                select stream;

            if (electrodeStreamSettings.Any())
            {
                return electrodeStreamSettings.First().MeaLayout;
            }

            // Last tier: auxiliary streams such as impedance, temperature, sideband and opto
            // stimulation.
            electrodeStreamSettings =
                from stream in streamSettingsList
                where stream.StreamID.SpecificType == EnStreamSpecificType.ImpedanceData ||
                      stream.StreamID.SpecificType == EnStreamSpecificType.TemperatureData ||
                      stream.StreamID.SpecificType == EnStreamSpecificType.QualityData ||
                      stream.StreamID.SpecificType == EnStreamSpecificType.SidebandData ||
                      stream.StreamID.SpecificType == EnStreamSpecificType.ScuSidebandData ||
                      stream.StreamID.SpecificType == EnStreamSpecificType.OptoStim
                select stream;

            if (electrodeStreamSettings.Any())
            {
                return electrodeStreamSettings.First().MeaLayout;
            }

            return null;
        }
    }
}
