/*
 * Extends StreamSettings for sampled-data streams with a PhysicalUnitInfoHandler and a version
 * number. CopyForNewPort builds settings for a connection from an output port's stream settings,
 * and Write and Read store the object as a SampledDataStreamSettings element whose content is the
 * handler followed by the base class's fields.
 */
using Branelor.DeviceTools;
using CaldaNor;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using System.Xml;

namespace NorneMex.Core.Streams
{
    public class SampledDataStreamSettings : StreamSettings
    {
        /// <summary>
        /// the info about physical units associated to headstages and indexes
        /// </summary>
        public PhysicalUnitInfoHandler PhysicalUnitInfoHandler { get; set; }
        

        public SampledDataStreamSettings() : base()
        {
            Version = 2; // latest
        }

        public SampledDataStreamSettings(EnStreamType streamType, EnStreamSpecificType specificType, string name, bool cascadedMeaLayout) : base(streamType, specificType, name, cascadedMeaLayout)
        {
            Version = 2; // latest
        }

        public SampledDataStreamSettings(EnStreamType streamType, EnStreamSpecificType specificType, string name, PortID originPortID) : base(streamType, specificType, name, originPortID)
        {
            Version = 2; // latest
        }

        /// <summary>
        /// Uses outPort.ID as the origin port. Guid, CascadedMeaLayout and source instrument come
        /// from outPort.OutPortStreamSettings, the other fields from outPortStreamSettings; the
        /// casts throw InvalidCastException unless outPortStreamSettings is a
        /// SampledDataStreamSettings.
        /// </summary>
        public override StreamSettings CopyForNewPort(InputPort dataInPort, DataOutPort outPort, ISolnenorSuiteInstrument inInstrument, StreamSettings outPortStreamSettings)
        {
            SampledDataStreamSettings acdss = new SampledDataStreamSettings(outPortStreamSettings.StreamID.StreamType, outPortStreamSettings.StreamID.SpecificType, outPortStreamSettings.StreamID.Name, outPort.ID);

            acdss.CascadedMeaLayout = outPort.OutPortStreamSettings.CascadedMeaLayout;

            // Carries over the output stream's Guid, one of the fields StreamID.Equals compares.
            acdss.StreamID.Guid = outPort.OutPortStreamSettings.StreamID.Guid;
            acdss.StreamID.SetSourceInstrument(outPort.OutPortStreamSettings.StreamID.SourceInstrumentID.Copy());
            acdss.MeaLayout = outPortStreamSettings.MeaLayout;


            if (outPortStreamSettings.DeviceID != null)
                acdss.DeviceID = new DeviceID(outPortStreamSettings.DeviceID);

            // The map is cloned so selection changes on the copy stay off the output port's map.
            if (outPortStreamSettings.ChannelStateMap != null)
                acdss.ChannelStateMap = outPortStreamSettings.ChannelStateMap.Copy();
            else
                acdss.ChannelStateMap = null;

            acdss.PhysicalUnitInfoHandler = ((SampledDataStreamSettings)outPortStreamSettings).PhysicalUnitInfoHandler;
            acdss.SelectedArrayIndex = ((SampledDataStreamSettings)outPortStreamSettings).SelectedArrayIndex;

            acdss.InfoStream = outPortStreamSettings.InfoStream.Copy();
            return acdss;
        }

        public override void Write(XmlWriter writer)
        {
            // The Version attribute must come before any child content, as XmlWriter requires, and
            // Read expects the handler before the base fields, so both methods must keep this
            // order.
            writer.WriteStartElement("SampledDataStreamSettings");
            writer.WriteAttributeString("Version", Version.ToString());
            PhysicalUnitInfoHandler.Write(writer);
            WriteWithoutStartElement(writer);
            writer.WriteEndElement();
        }

        public override CaldaNor.ResultTuple Read(XmlReader reader)
        {
            reader.ReadStartElement("SampledDataStreamSettings");
            PhysicalUnitInfoHandler = new PhysicalUnitInfoHandler();
            PhysicalUnitInfoHandler.Read(reader);
            CaldaNor.ResultTuple result = ReadWithoutStartElement(reader);
            // The end tag is consumed only on success; after a failure the reader stays inside the
            // element.
            if (result.IsOK())
                reader.ReadEndElement();
            return result;
        }

    }
}
