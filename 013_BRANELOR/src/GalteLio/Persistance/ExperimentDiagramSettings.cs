using NorneMex.Core.Instruments.Accessories;
using System;
using System.Collections.Generic;
using NorneMex.Utilities;
using YAXLib;

namespace GalteLio.Persistance
{
    /// <summary>
    /// Persistence of the position of instruments on the experiment diagram. Nodes contain the instrument ID and all connectors the source instrument and port id.
    /// </summary>
    public class ExperimentDiagramSettings
    {
        /// <summary>
        /// Written as an attribute of the root XML element rather than a child element. The
        /// constructor always sets it to 1.
        /// </summary>
        [YAXAttributeForClass]
        public int Version { get; private set; }

        /// <summary>
        /// The XML element name is fixed as "NodeSettingsList", so renaming the property does not
        /// change the file format.
        /// </summary>
        [YAXSerializeAs("NodeSettingsList")]
        public List<NodeSettings> NodeSettings { get; set; }

        public List<ConnectionSettings> ConnectionSettings { get; set; }


        public ExperimentDiagramSettings()
        {
            this.Version = 1;
            this.NodeSettings = new List<NodeSettings>();
        }

        public static ExperimentDiagramSettings GetDummySettings()
        {
            var settings = new ExperimentDiagramSettings();

            var testNodeSettings = new NodeSettings { InstrumentID = new InstrumentIdentifier(), NodePosition = new NodePosition { OffsetX = 100, OffsetY = 200, PositionX = 300, PositionY = 400, Width = 150, Height = 80, ActualWidth = 150, ActualHeight = 80 } };

            settings.NodeSettings.Add(testNodeSettings);

            return settings;
        }

        public string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }

        /// <summary>
        /// YAXLib warnings throw as well as errors, so a partly matching file fails instead of
        /// giving partially filled settings.
        /// </summary>
        public static void FromXmlString(string xmlString, out ExperimentDiagramSettings settings)
        {
            YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }

        /// <summary>
        /// Get the position for a given instrument.
        /// </summary>
        /// <param name="id">Instrument ID of the instrument of interest.</param>
        /// <returns>Returns <c>null</c> when the instrument ID cannot be mapped to a position.</returns>
        public NodePosition GetNodePositionForInstrument(InstrumentIdentifier id)
        {
            // Linear scan. If an instrument appears twice, the first node wins. A node with a null
            // InstrumentID throws here.
            foreach (NodeSettings nodeSettings in this.NodeSettings)
            {
                if (nodeSettings.InstrumentID.Equals(id))
                {
                    return nodeSettings.NodePosition;
                }
            }
            return null;
        }
    }
}
