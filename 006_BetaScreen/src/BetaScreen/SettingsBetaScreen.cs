/*
 * Serializes the instrument settings and a per-headstage map of experiment settings into one XML
 * element, and reads that element back. GetXmlString writes a version attribute, the base
 * settings, then one Experiment element per map entry with the key as its ID attribute.
 * FromXmlString reads the window state, the name and each Experiment into a fresh instance. Any
 * exception while reading yields default settings and a fail result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using CaldaNor;

using NorneMex.Core.Instruments.Accessories;

namespace BetaScreen
{
    /// <summary>
    /// The settings of a Beta-Screen instrument: the instrument window settings and the experiment settings of
    /// each headstage (well), keyed by its ID.
    /// </summary>
    public class SettingsBetaScreen : InstrumentSettings
    {
        /// <summary>
        /// Written as the version attribute of the root element.
        /// </summary>
        const int cFileFormatVersion_v1 = 1;
        const string cXmlTag_SettingsBetaScreen = "SettingsBetaScreen";
        const string cXmlTag_ExperimentSettings = "ExperimentSettings";
        const string cXmlTag_Experiment = "Experiment";
        const string cXmlAttribute_ID = "ID";

        public SettingsBetaScreen()
        {
            Version = cFileFormatVersion_v1;
            ExperimentSettings = new Dictionary<int, SettingsExperiment>();
        }

        /// <summary>
        /// Gets the experiment settings per headstage ID.
        /// </summary>
        public Dictionary<int, SettingsExperiment> ExperimentSettings { get; private set; }

        /// <summary>
        /// Gets the settings as XML string to be saved with the other instruments' settings.
        /// </summary>
        /// <returns>The XML string.</returns>
        public override string GetXmlString()
        {
            // No XML declaration is written, so the string can be placed inside another document.
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings() { Indent = true, IndentChars = "\t", OmitXmlDeclaration = true };
            using (StringWriter stringWriter = new StringWriter())
            {
                // The writer is disposed before the string is read, so all of its buffered output
                // has reached the StringWriter.
                using (XmlWriter writer = XmlWriter.Create(stringWriter, xmlWriterSettings))
                {
                    writer.WriteStartElement(cXmlTag_SettingsBetaScreen);
                    writer.WriteAttributeString(WellKnown.Xml.A_VER, Version.ToString());
                    WriteXml(writer);
                    writer.WriteStartElement(cXmlTag_ExperimentSettings);
                    // Each key becomes the ID attribute of its Experiment element.
                    foreach (KeyValuePair<int, SettingsExperiment> experiment in ExperimentSettings)
                    {
                        writer.WriteStartElement(cXmlTag_Experiment);
                        writer.WriteAttributeString(cXmlAttribute_ID, experiment.Key.ToString());
                        // The experiment writes its own content inside the Experiment element.
                        experiment.Value.Write(writer);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }

                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Reads settings back from the XML string GetXmlString wrote.
        /// </summary>
        /// <param name="xmlSettingsNodeString">The XML string.</param>
        /// <param name="settings">The settings read (defaults if the string cannot be read).</param>
        /// <returns>The result of reading.</returns>
        public static ResultTuple FromXmlString(string xmlSettingsNodeString, out SettingsBetaScreen settings)
        {
            // Starts from defaults, so any element that is not present keeps its default value.
            settings = new SettingsBetaScreen();
            try
            {
                XElement root = XElement.Parse(xmlSettingsNodeString);
                // A wrong root element fails and leaves the default settings in the out parameter.
                if (root.Name != cXmlTag_SettingsBetaScreen)
                {
                    return ResultTuple.CreateFailTuple("Unexpected XML tag: " + root.Name);
                }

                // Missing or unparsable text reads as false.
                settings.IsInstrumentWindowOpen = bool.TryParse((string)root.Element(nameof(IsInstrumentWindowOpen)), out bool isOpen) && isOpen;
                // A missing element gives null.
                settings.UserDefinedName = (string)root.Element(nameof(UserDefinedName));

                XElement experiments = root.Element(cXmlTag_ExperimentSettings);
                if (experiments != null)
                {
                    foreach (XElement experiment in experiments.Elements(cXmlTag_Experiment))
                    {
                        // A missing or non-numeric ID throws and ends in the catch below with
                        // default settings.
                        int id = int.Parse((string)experiment.Attribute(cXmlAttribute_ID));
                        SettingsExperiment settingsExperiment = new SettingsExperiment(id);
                        // Only the first child element of an Experiment is handed to Read; an
                        // Experiment without children throws.
                        using (XmlReader reader = XmlReader.Create(new StringReader(experiment.Elements().First().ToString())))
                        {
                            settingsExperiment.Read(reader);
                        }

                        // A repeated ID replaces the earlier entry.
                        settings.ExperimentSettings[id] = settingsExperiment;
                    }
                }

                return ResultTuple.CreateOkTuple();
            }
            catch (Exception e)
            {
                // Values read so far are discarded, and the caller gets a fresh default instance.
                settings = new SettingsBetaScreen();
                return ResultTuple.CreateFailTuple(e.Message);
            }
        }
    }
}
