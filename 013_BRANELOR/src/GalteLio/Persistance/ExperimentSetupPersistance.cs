/*
 * Saves and loads experiment setups as XML under one fixed root element. Saving builds a document
 * with a header element, an Experiment element assembled by PersistanceTools from the instrument
 * control's XML pieces, and the diagram settings. Loading checks the root and the header, requires
 * Experiment Version 1, then reads instruments, connections, sync connections and diagram settings
 * into a LoadResult. Problems with single items are recorded there rather than stopping the load.
 * Instruments are first collected as InstrumentSettingsInfo entries and only then created through
 * InstrumentFactory, with each successfully configured one registered in InstanceManager.
 */
using GalteLio.InstrumentManagement;
using GalteLio.PluginManagement;
using CaldaNor;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using NorneMex.Core.Instruments.Accessories;
using YAXLib;

namespace GalteLio.Persistance
{
    public class ExperimentSetupPersistance
    {
        const string XmlRoot = "SolneNor_Suite";
        /// <summary>
        /// One header is shared by every save from this object. The constructor sets the program
        /// name, version and current culture, and FileDate is refreshed on each save.
        /// </summary>
        public ExperimentSetupXmlHeader XmlHeader { get; private set; }

        public static void WriteXmlToFile(XDocument xdoc, string fileName)
        {
            // Writes with indentation. Leaving the using block disposes the writer, which closes
            // the file.
            using (XmlWriter writer = XmlWriter.Create(fileName, new XmlWriterSettings() { Indent = true }))
            {
                xdoc.WriteTo(writer);
                writer.Flush();
            }
        }

        public ExperimentSetupPersistance(string assemblyName, string assemblyVersion)
        {
            XmlHeader = new ExperimentSetupXmlHeader();
            XmlHeader.ProgramName = assemblyName;
            XmlHeader.ProgramVersion = assemblyVersion;
            XmlHeader.CultureName = CultureInfo.CurrentCulture.Name;
        }

        public XDocument CreateXDocumentFromExperiment(string originalFileName, string description, InstrumentControl instrumentControl, ExperimentDiagramSettings expDiagramSettings)
        {
            XElement rootElement = new XElement(XmlRoot);
            XDocument xdoc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), rootElement);

            // FileDate is stamped on every call, so the shared header changes with each save.
            XmlHeader.FileDate = DateTime.Now;
            // The header, the experiment element and the diagram are each serialized to a string
            // and parsed back into an element. The header is inserted first, and the other two are
            // appended after it in that order.
            XElement xmlHeaderElement = XElement.Parse(XmlHeader.GetXmlString());
            rootElement.AddFirst(xmlHeaderElement);

            var xmlData = new SerializationXmlData(
                instrumentControl.GetConnectionsVersion(),
                instrumentControl.GetInstrumentXmlElements(),
                instrumentControl.GetConnectionXmlElements(),
                instrumentControl.GetSyncConnectionXmlElements());
            XElement experimentSetupElement = XElement.Parse(PersistanceTools.GetXmlStringForExperimentElement(originalFileName, description, xmlData));
            rootElement.Add(experimentSetupElement);


            XElement diagram = XElement.Parse(expDiagramSettings.GetXmlString());
            rootElement.Add(diagram);

            return xdoc;
        }

        public LoadResult LoadFromXmlFile(string fileName, string pathToConfigFiles)
        {
            // LoadFailed starts false and is set only by the root/header check or the Experiment
            // version check. Exceptions take another route: they are recorded as failed
            // instruments.
            LoadResult loadResult = new LoadResult() { LoadFailed = false };

            try
            {
                XDocument xdoc = XDocument.Load(fileName);

                (ResultTuple, ResultTuple) rootTestResult = VerifyRootElement(xdoc);

                loadResult.VersionTestResult = rootTestResult.Item2;

                if (rootTestResult.Item1.IsOK())
                {
                    XElement experimentXElement = xdoc.Root.Element("Experiment");
                    // Throws if the Experiment element or its Version attribute is missing or not
                    // an integer. The exception ends the load in the catch below.
                    var version = int.Parse(experimentXElement.Attribute("Version").Value);
                    if (version != 1)
                    {
                        loadResult.LoadFailed = true;
                        loadResult.FailReason = "Wrong file header version";
                        return loadResult;
                    }

                    var tupleResult = LoadInstruments(pathToConfigFiles, xdoc, loadResult);
                    tupleResult.IsOK();

                    // Elements (plural) is used here, so connections are gathered from every
                    // Experiment element under the root, not only the first.
                    var experimentElement = xdoc.Root.Elements("Experiment");
                    var connections = experimentElement.Elements("Connections").Elements("Connection");
                    foreach (var c in connections)
                        LoadConnection(c, loadResult);

                    var syncConnections = experimentElement.Elements("SyncConnections").Elements("SyncConnection");
                    foreach (var c in syncConnections)
                        LoadSyncConnection(c, loadResult);

                    // Diagram
                    XElement diagram = xdoc.Root.Element("ExperimentDiagramSettings");
                    // The diagram is optional. Without it, the empty ExperimentDiagramSettings
                    // created by LoadResult stays in place.
                    if (diagram != null)
                    {
                        ExperimentDiagramSettings expDiagramSettings;
                        ExperimentDiagramSettings.FromXmlString(diagram.ToString(), out expDiagramSettings);
                        loadResult.ExperimentDiagramSettings = expDiagramSettings;
                    }
                }
                else
                {
                    loadResult.LoadFailed = true;
                    loadResult.FailReason = rootTestResult.Item1.Message;
                }
            }
            catch (Exception ex)
            {
                // Any exception ends up here, such as a missing file, malformed XML or a missing
                // attribute. It is recorded as a failed instrument with no instance while
                // LoadFailed stays false, so callers must also check the failed instruments.
                loadResult.AddFailedInstrument(ex.Message, null);
            }

            return loadResult;
        }


        #region private methodes

        /// <summary>
        /// Works in two passes. The first pass parses each Instrument element's identifier from its
        /// first child node and queues only the ones that parse. The second pass creates and
        /// configures the queued instruments. The returned tuple is the result of the last
        /// identifier parse, or OK when there are no instruments.
        /// </summary>
        static ResultTuple LoadInstruments(string pathToConfigFiles, XDocument xdoc, LoadResult loadResult)
        {
            var instrumentElements = xdoc.Root.Elements("Experiment").Elements("Instruments").Elements("Instrument");

            var instrumentSettingsInfo = new List<InstrumentSettingsInfo>();
            ResultTuple resultTuple = ResultTuple.CreateOkTuple();

            foreach (XElement e in instrumentElements)
            {
                // int.Parse throws when the Version attribute is absent or not numeric, which
                // aborts the whole load through the caller's catch.
                var version = int.Parse(e.Attribute("Version").Value);
                resultTuple = YaxSerialization.FromXmlString(e.FirstNode.ToString(), out InstrumentIdentifier instrumentID, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
                if (resultTuple.IsOK())
                    SetInstrumentInfo(instrumentID, e, instrumentSettingsInfo);
                else
                {
                    loadResult.AddFailedInstrument(resultTuple.Message, null);
                }
            }

            foreach (var instrumentSetting in instrumentSettingsInfo)
            {
                LoadAndSetInstrumentData(instrumentSetting, loadResult, pathToConfigFiles);
            }

            return resultTuple;
        }

        /// <summary>
        /// Keeps only the first child node of InstrumentData as text, and null when the element or
        /// its child is missing. For Settings it keeps the whole element including its own tag.
        /// </summary>
        static void SetInstrumentInfo(InstrumentIdentifier instrumentID, XElement xe, List<InstrumentSettingsInfo> instrumentSettingsInfo)
        {
            InstrumentSettingsInfo instrumentSettings = new InstrumentSettingsInfo()
            {
                InstrumentID = instrumentID
            };

            XElement dataNode = xe.Element("InstrumentData");
            if (dataNode != null)
            {
                if (dataNode.FirstNode != null)
                    instrumentSettings.InstrumentData = dataNode.FirstNode.ToString();
                else
                    instrumentSettings.InstrumentData = null;
            }
            else
                instrumentSettings.InstrumentData = null;

            XElement settingsNode = xe.Element("Settings");
            if (settingsNode != null)
            {
                instrumentSettings.SettingsData = settingsNode.ToString();
            }
            else
                instrumentSettings.SettingsData = null;

            instrumentSettingsInfo.Add(instrumentSettings);
        }

        /// <summary>
        /// Steps run in order: get the instance, apply the data, then apply the settings. A data
        /// failure is recorded but does not stop the settings step, so the same instrument can be
        /// listed as failed and later as loaded.
        /// </summary>
        static void LoadAndSetInstrumentData(InstrumentSettingsInfo instrumentSetting, LoadResult loadResult, string pathToConfigFiles)
        {
            Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument> instrumentInstance = InstrumentFactory.GetInstrumentInstanceOf(instrumentSetting.InstrumentID.UniqueName, instrumentSetting.InstrumentID.Guid);
            if (instrumentInstance == null)
            {
                loadResult.AddFailedInstrument($"Cannot get instrument instance of {instrumentSetting.InstrumentID.UniqueName}, {instrumentSetting.InstrumentID.Guid.ToString("D")}", null);
                return;
            }

            if (instrumentSetting.InstrumentData != null)
            {
                var res = instrumentInstance.Item2.SetDataFromXmlString(instrumentSetting.InstrumentData);
                if (!res.IsOK())
                {
                    loadResult.AddFailedInstrument(res.Message, instrumentInstance);
                }
            }

            //instrument settings
            if (instrumentSetting.SettingsData != null)
            {
                var res = instrumentInstance.Item2.SetSettingsFromXmlString(instrumentSetting.SettingsData, pathToConfigFiles);
                if (res.IsOK())
                {
                    instrumentInstance.Item2.SetID(instrumentSetting.InstrumentID);
                    // Only an instrument whose settings were applied is registered with
                    // InstanceManager and added to LoadedInstruments.
                    InstanceManager.AddInstance(instrumentSetting.InstrumentID.Guid, instrumentSetting.InstrumentID.Instance);
                }
                else
                {
                    // The ID is set even on failure, so the failed entry still carries the
                    // instrument's identity.
                    instrumentInstance.Item2.SetID(instrumentSetting.InstrumentID);
                    loadResult.AddFailedInstrument(res.Message, instrumentInstance);
                    return;
                }

                loadResult.AddLoadedInstrument(instrumentInstance);
            }
            else
                loadResult.AddFailedInstrument("Cannot find XML element: Settings", instrumentInstance);
        }

        /// <summary>
        /// Deserializes the whole Connection element with the errors-only policy, so warnings do
        /// not mark it as failed. On failure, whatever object the deserializer returned is stored
        /// next to the message. An element with no child node throws at FirstNode and ends the
        /// whole load in the outer catch.
        /// </summary>
        static void LoadConnection(XElement connectionElement, LoadResult loadResult)
        {
            var s = connectionElement.ToString();
            {
                var s1 = connectionElement.FirstNode.ToString();
                var result = YaxSerialization.FromXmlString(connectionElement.ToString(), out Connection c, YAXExceptionHandlingPolicies.ThrowErrorsOnly);
                if (result.IsOK())
                    loadResult.AddLoadedConnection(c);
                else
                    loadResult.AddFailedConnections(result.Message, c);
            }
        }

        /// <summary>
        /// Same as LoadConnection, but with the policy that also fails on warnings, so a sync
        /// connection is rejected on either warnings or errors.
        /// </summary>
        static void LoadSyncConnection(XElement connectionElement, LoadResult loadResult)
        {
            var s = connectionElement.ToString();
            {
                var s1 = connectionElement.FirstNode.ToString();
                var result = YaxSerialization.FromXmlString(connectionElement.ToString(), out SyncConnection c, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
                if (result.IsOK())
                    loadResult.AddLoadedSyncConnection(c);
                else
                    loadResult.AddFailedSyncConnections(result.Message, c);
            }
        }

        (ResultTuple, ResultTuple) VerifyRootElement(XDocument xdoc)
        {
            // Returns a pair: first the format check, then the version notice. The notice stays OK
            // unless the header's Version is 1.
            ResultTuple resultTuple = ResultTuple.CreateOkTuple();
            ResultTuple resultExperimentSetup = resultTuple;

            if (xdoc.Root == null)
                return (resultTuple = ResultTuple.CreateFailTuple("root in document not found"), resultExperimentSetup);

            if (xdoc.Root.Name.ToString() != XmlRoot)
                return (resultTuple = ResultTuple.CreateFailTuple("wrong root, wrong file format"), resultExperimentSetup);

            // The header must be an ExperimentSetup element directly under the root, and only the
            // first one is read.
            XElement experimentSetupXElement = xdoc.Root.Elements("ExperimentSetup").FirstOrDefault();
            if (experimentSetupXElement != null)
            {
                resultTuple = YaxSerialization.FromXmlString(experimentSetupXElement.ToString(), out ExperimentSetupXmlHeader xmlHeader, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
                // Version 2 passes without a notice. Version 1 passes the format check but fills
                // the second item with a warning. Any other version fails the check.
                if (xmlHeader.Version != 1 && xmlHeader.Version != 2)
                {
                    resultTuple = ResultTuple.CreateFailTuple("wrong XmlHeader version");
                }
                else if (xmlHeader.Version == 1)
                {
                    resultExperimentSetup = (ResultTuple.CreateFailTuple("Attention! Due to extensive changes in the internal structure of the software, old experiment files might no longer work. If an experiment file opens in the new software, please save it again in the new version before use. If an experiment won't open, it needs to be rebuild in the new software version."));
                }
            }
            else
                resultTuple = ResultTuple.CreateFailTuple("wrong xml XmlHeader, wrong file format");

            return (resultTuple, resultExperimentSetup);
        }

        #endregion
    }
}
