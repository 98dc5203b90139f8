/*
 * Loads the device configuration XML from a config folder and finds the Device entries whose
 * hexadecimal VendorID and ProductID match the given device. For every MeaID listed under each
 * accepted MEA connector, it registers a predefined MEA layout. Load drives the flow:
 * ReadHeaderInfos checks the header, then Load and ProcessMeaConnectorEl filter each connector by
 * adapter type, and ProcessMeaIDSubNode reads each layout file through
 * LoadMeaLayoutFromConfigFiles. Errors from all connectors are gathered into one text instead of
 * stopping at the first. The layouts collection that Load builds is the state read by
 * CombinePredefined and the GetDefault and GetAvailable methods, so Load must run first, and each
 * Load call replaces that collection.
 */
using Branelor.DeviceTools;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Branelor.MeaConfigurations
{
    public class DataSourceMeaConfiguration
    {
        /// <summary>
        /// Defines all available Layout Usages.
        /// Do not change the order as it would mess up existing settings.
        /// Same with adding new values: Always add at the end.
        /// </summary>
        public enum EnLayoutUsage
        {
            /// <summary>
            /// Unknown has value 0, the enum's default; GetLayoutUsageFromText never returns it.
            /// </summary>
            Unknown,
            Release,
            TestMode,
            Experimental,
            Custom,
            CustomNMI,
            Custom1,
            Custom2,
            Custom3
        };

        /// <summary>
        /// Replaced with an empty collection at the start of every Load call and then filled from
        /// the connector entries. It stays null until Load has run, and every query method below
        /// forwards to it.
        /// </summary>
        private Layouts layouts;
        /// <summary>
        /// Set from the header FileDate by ReadHeaderInfos only when the text parses; a failed
        /// parse leaves the earlier value in place.
        /// </summary>
        private DateTime dateTime;

        /// <summary>
        /// Taken from the matching device's MaxParallelMEAConnectors element during Load.
        /// </summary>
        public int MaxParallelMeaConnectors { get; set; }
        /// <summary>
        /// Overwritten for every connector read under a matching device. After Load it holds the
        /// value of the last connector in document order, whether or not that connector passed the
        /// adapter check.
        /// </summary>
        public int MaxParallelChips { get; set; }

        /// <summary>
        /// Builds the per-layout file path. For example, configFilePath "cfg" and meaID "MEA120"
        /// give "cfg" joined with "MEA120.xml" using the platform path separator.
        /// </summary>
        public static string GetLayoutFilePath(string configFilePath, string meaID)
        {
            return Path.Combine(configFilePath, meaID + ".xml");
        }

        /// <summary>
        /// Returns a fail result when the file is missing, the header is incomplete, no Device
        /// element exists, any connector reported errors, or no connector was accepted; otherwise
        /// it returns OK. Only Device elements under BranelorDeviceConfiguration/Devices are
        /// searched.
        /// </summary>
        public DeviceResult Load(DeviceID deviceID, string configFilePath)
        {
            // Reset first so a repeated Load never mixes in layouts from an earlier device or
            // folder; layouts that loaded before an error in this call remain registered.
            layouts = new Layouts();
            string filepath = Path.Combine(configFilePath, "BranelorDeviceConfiguration.xml");

            DeviceResult result;

            if (!File.Exists(filepath))
            {
                result = DeviceResult.CreateFailResult(filepath + " not found");
            }
            else
            {
                // XDocument.Load throws for unreadable or malformed XML; that exception is not
                // caught here and reaches the caller.
                XDocument doc = XDocument.Load(filepath);

                result = ReadHeaderInfos(doc);
                if (!result.IsOK())
                {
                    return result;
                }

                IEnumerable<XElement> devices =  doc.Elements("BranelorDeviceConfiguration").Elements("Devices").Elements("Device");

                // Elements returns a lazy query, so the cast normally fails and ToList
                // materializes it. Any and the foreach below then walk the same list instead of
                // querying the XML twice.
                IEnumerable<XElement> deviceNodes = devices as IList<XElement> ?? devices.ToList();
                if (!deviceNodes.Any())
                {
                    result = DeviceResult.CreateFailResult("Device element not found in configuration file");
                }
                else
                {
                    // Process the whole XML file and collect all errors for output on the screen.
                    string fullErrorText = string.Empty;
                    bool deviceFound = false;

                    // A missing VendorID, ProductID, MaxParallelMEAConnectors, Name or
                    // MaxParallelChips element makes Element return null, so .Value throws. The
                    // catch turns that into error text and ends the whole device loop. Format and
                    // overflow exceptions from the number parsing are not caught.
                    try
                    {
                        foreach (XElement deviceEl in deviceNodes)
                        {
                            // IDs are read as hexadecimal, e.g. "1F" gives 31. Every Device entry
                            // with matching IDs is processed, not just the first.
                            ushort vendorId = Convert.ToUInt16(deviceEl.Element("VendorID").Value, 16);
                            ushort productId = Convert.ToUInt16(deviceEl.Element("ProductID").Value, 16);

                            if (vendorId == deviceID.VendorID && productId == deviceID.ProductID)
                            {
                                MaxParallelMeaConnectors = int.Parse(deviceEl.Element("MaxParallelMEAConnectors").Value);

                                List<XElement> meaConnEls = deviceEl.Elements("MEAConnectors").Elements("MEAConnector").ToList();
                                foreach (XElement meaConnectorEl in meaConnEls)
                                {
                                    string connectorType = meaConnectorEl.Element("Name").Value;

                                    MaxParallelChips = int.Parse(meaConnectorEl.Element("MaxParallelChips").Value);

                                    // Stays 0 when the optional NumberOfChannels element is
                                    // absent; the two device checks below may replace it.
                                    int numberOfChannels = 0;

                                    if (meaConnectorEl.Element("NumberOfChannels") != null)
                                    {
                                        numberOfChannels = int.Parse(
                                            meaConnectorEl.Element("NumberOfChannels").Value
                                        );
                                    }

                                    bool adapterTypeCheckOk = true;
                                    // For this device family the channel count is forced to 256,
                                    // whatever the XML says. The connector is accepted only when
                                    // its Name equals the string for the current adapter type;
                                    // adapter types not listed here leave the check true and
                                    // accept every connector.
                                    if (deviceID.IsMea21_256Device())
                                    {
                                        numberOfChannels = 256;

                                        if (
                                            deviceID.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.MEA256 ||
                                            deviceID.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.MEA252
                                        )
                                        {
                                            adapterTypeCheckOk = connectorType == "BRANELOR_MEA2100-256";
                                        }
                                        else if (deviceID.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.MEA_2_252_2)
                                        {
                                            adapterTypeCheckOk = connectorType == "BRANELOR_MEA2100-2_252_2";
                                        }
                                        else if (deviceID.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.MEA_2_252_2_6Well)
                                        {
                                            adapterTypeCheckOk = connectorType == "BRANELOR_MEA2100-2_252_2_6Well";
                                        }
                                        else if (deviceID.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.MEA_2_252_2_9Well)
                                        {
                                            adapterTypeCheckOk = connectorType == "BRANELOR_MEA2100-2_252_2_9Well";
                                        }
                                        else if (deviceID.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.MEA_2_252_2_Test)
                                        {
                                            adapterTypeCheckOk = connectorType == "BRANELOR_MEA2100-2_252_2_Test";
                                        }
                                        else if (deviceID.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.Unknown)
                                        {
                                            adapterTypeCheckOk = connectorType == "Unknown";
                                        }
                                        else if (deviceID.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.None)
                                        {
                                            adapterTypeCheckOk = connectorType == "None";
                                        }
                                    }

                                    // Supplies a channel count for an SCU connector that gave
                                    // none: 32 or 64 depending on the device kind, otherwise it
                                    // stays 0.
                                    if (connectorType == "BRANELOR_SCU" && numberOfChannels == 0)
                                    {
                                        if (deviceID.IsMe2100Device())
                                        {
                                            numberOfChannels = 32;
                                        }
                                        else if (deviceID.IsMea2100LpDevice())
                                        {
                                            numberOfChannels = 64;
                                        }
                                    }

                                    // Connectors rejected by the adapter check add neither layouts
                                    // nor errors and do not count toward deviceFound.
                                    if (adapterTypeCheckOk)
                                    {
                                        string error = ProcessMeaConnectorEl(
                                            deviceID, configFilePath, 
                                            connectorType, meaConnectorEl, numberOfChannels
                                        );
                                        // An empty string means success. That includes a connector
                                        // that ProcessMeaConnectorEl skipped for a name mismatch,
                                        // which still marks the device as found.
                                        if (error != string.Empty)
                                        {
                                            fullErrorText += error;
                                        }
                                        else
                                        {
                                            deviceFound = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (NullReferenceException e)
                    {
                        fullErrorText += e.Message;
                    }

                    // Collected errors take precedence over the not-found message, so a device
                    // that matched but had broken layout files reports those file errors.
                    if (fullErrorText != string.Empty)
                    {
                        result = DeviceResult.CreateFailResult(fullErrorText);
                    }
                    else if (!deviceFound)
                    {
                        result = DeviceResult.CreateFailResult(
                            string.Format(
                                "Device ({0:X},{1:X}) not found in configuration file {2}",
                                deviceID.VendorID, deviceID.ProductID, filepath
                            )
                        );
                    }
                    else
                    {
                        result = DeviceResult.CreateOkResult();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Registers every MeaID under the connector and returns their joined error text. It
        /// returns an empty string when all layouts loaded or when the connector was skipped.
        /// </summary>
        private string ProcessMeaConnectorEl(DeviceID deviceID, string configFilePath, string connectorType, XElement meaConnectorEl, int numberOfChannels)
        {
            string fullErrorText = string.Empty;

            string currMeaIdForCasting;
            // For MEA60, MEA2x60 and MEA120 the expected connector name is fixed here. For numeric
            // adapter values 1000 to 1005 it is the adapter's own type string. Any other type gets
            // an empty string, which the guard below never compares, because that guard covers the
            // same set of types.
            switch (deviceID.PropDeviceConfig.AdapterType) // Typecast from deviceID.adapterType to string
            {
                case DeviceID.EnAdapterType.MEA60:
                    currMeaIdForCasting = "MEA2100_HS60";
                    break;
                case DeviceID.EnAdapterType.MEA2x60:
                    currMeaIdForCasting = "MEA2100_HS2x60";
                    break;
                case DeviceID.EnAdapterType.MEA120:
                    currMeaIdForCasting = "MEA2100_HS120";
                    break;
                default:
                    currMeaIdForCasting = (int)deviceID.PropDeviceConfig.AdapterType >= 1000 && (int)deviceID.PropDeviceConfig.AdapterType <= 1005 ? deviceID.PropDeviceConfig.GetAdapterTypeString() : "";
                    break;
            }
            // For those adapter types, a connector with another name is skipped silently, with no
            // error and no layouts.
            if (IsNMIOrMEA2100AdapterType(deviceID.PropDeviceConfig.AdapterType) && connectorType != currMeaIdForCasting)
            {
                return string.Empty;
            }

            // We're in e.g. 120 Electrode Adapter Config and in XML File "MEA2100Mini"; no match -> skip this loop

            foreach (XElement meaIdEl in meaConnectorEl.Elements("MeaIDs").Elements("MeaID"))
            {
                // Read optional additional attributes
                EnLayoutUsage layoutUsage = EnLayoutUsage.Release;

                // Only the LayoutUsage attribute is read; other attributes on MeaID are ignored,
                // and Release stays when the attribute is absent.
                foreach (XAttribute att in meaIdEl.Attributes())
                {
                    if (att.Name == "LayoutUsage")
                    {
                        layoutUsage = GetLayoutUsageFromText(att.Value);
                    }
                }

                // The error text is passed through each call, so messages from all MeaIDs
                // accumulate in document order.
                fullErrorText = ProcessMeaIDSubNode(
                    configFilePath,
                    meaIdEl.Value,
                    fullErrorText,
                    deviceID.PropDeviceConfig.AdapterType,
                    connectorType,
                    numberOfChannels,
                    layoutUsage
                );
            }

            return fullErrorText;
        }

        private EnLayoutUsage GetLayoutUsageFromText(string txt)
        {
            // Matching is exact and case-sensitive. Unrecognised text, including "Unknown" or
            // "release", falls back to Release.
            switch (txt)
            {
                case "Release":
                    return EnLayoutUsage.Release;
                case "TestMode":
                    return EnLayoutUsage.TestMode;
                case "Experimental":
                    return EnLayoutUsage.Experimental;
                case "Custom":
                    return EnLayoutUsage.Custom;
                case "CustomNMI":
                    return EnLayoutUsage.CustomNMI;
                case "Custom1":
                    return EnLayoutUsage.Custom1;
                case "Custom2":
                    return EnLayoutUsage.Custom2;
                case "Custom3":
                    return EnLayoutUsage.Custom3;
                default:
                    break;
            }
            return EnLayoutUsage.Release;
        }

        /// <summary>
        /// Loads the layout file for meaID. On failure it appends the message plus a newline to the
        /// running error text; on success it hands the layout to the collection, which decides
        /// whether to keep it.
        /// </summary>
        private string ProcessMeaIDSubNode(string configFilePath, string meaID, string fullErrorText, DeviceID.EnAdapterType adapterType, string connectorType, int numberOfChannels, EnLayoutUsage layoutUsage)
        {
            CaldaNor.ResultTuple resultInfo = LoadMeaLayoutFromConfigFiles(configFilePath, meaID, out MeaLayout meaLayout);

            if (!resultInfo.IsOK())
            {
                fullErrorText = fullErrorText + resultInfo.Message + "\n";
            }
            else
            {
                layouts.AddPredefinedIfValid(
                    meaLayout,
                    adapterType,
                    connectorType,
                    numberOfChannels,
                    layoutUsage
                );
            }

            return fullErrorText;
        }

        /// <summary>
        /// True for MEA60, MEA2x60, MEA120 and any adapter type whose numeric value lies from 1000
        /// to 1005 inclusive. The same set drives the name mapping in ProcessMeaConnectorEl.
        /// </summary>
        private bool IsNMIOrMEA2100AdapterType(DeviceID.EnAdapterType adapterType)
        {
            bool retValue = false;
            DeviceID.EnAdapterType enAdaptertype = adapterType;
            switch (enAdaptertype)
            {
                case DeviceID.EnAdapterType.MEA60:
                case DeviceID.EnAdapterType.MEA2x60:
                case DeviceID.EnAdapterType.MEA120:
                    retValue = true;
                    break;
                default:
                    if ((int)adapterType >= 1000 && (int)adapterType <= 1005)
                    {
                        retValue = true;
                    }
                    break;
            }
            return retValue;
        }

        /// <summary>
        /// Reads a single predefined MEA layout from the given orig Config path, and meaID; required files:
        /// "[configFilePath]/[meaID].xml.
        /// </summary>
        /// <param name="configFilePath">cfg path</param>
        /// <param name="meaID">e.g. MEA2100-60 or MEA120</param>
        /// <param name="layout">the associated layout that shall be filled by this call</param>
        /// <returns>Success or Fail</returns>
        public static CaldaNor.ResultTuple LoadMeaLayoutFromConfigFiles(string configFilePath, string meaID, out MeaLayout layout)
        {
            // Created before loading so the caller always receives an instance, even when the
            // returned result is a failure.
            layout = new MeaLayout();

            string layoutXmlFile = GetLayoutFilePath(configFilePath, meaID);  // path to pre-defined XML-files

            try
            {
                // Converts the DeviceResult into a ResultTuple with the same success flag and
                // message; any exception from reading the file becomes a fail tuple carrying its
                // message.
                DeviceResult result;
                result = layout.Load(layoutXmlFile);
                return CaldaNor.ResultTuple.Create(
                    Tuple.Create(
                        result.IsOK(),
                        result.Message
                    )
                );
            }
            catch (Exception z)
            {
                return CaldaNor.ResultTuple.CreateFailTuple(z.Message);
            }
        }

        /// <summary>
        /// Reads header information from the Branelor Device Configuration file
        /// </summary>
        /// <param name="doc">xml document</param>
        /// <returns>A DeviceResult object with information about the success of the opertation</returns>
        private DeviceResult ReadHeaderInfos(XDocument doc)
        {
            // A missing Header, Version or FileDate element surfaces as a null reference and
            // becomes a fail result. An unparseable date only writes a trace line and still
            // returns OK.
            try
            {
                string version = doc.Root.Element("Header").Element("Version").Value;
                string dateString = doc.Root.Element("Header").Element("FileDate").Value;
                try
                {
                    dateTime = DateTime.Parse(dateString);
                }
                catch (FormatException e)
                {
                    Trace.TraceInformation("Could not parse BranelorDeviceConfiguration date: " + e.Message);
                }
                return DeviceResult.CreateOkResult();
            }
            catch (NullReferenceException e)
            {
                return DeviceResult.CreateFailResult(e.Message);
            }
        }

        public MeaLayout CombinePredefined(MultiLinearLayoutInfo multiLinear, bool electrodeTypeFromMultiLinear, List<string> selectedIDs, string name, string arrayType, int fixedOffset)
        {
            List<MeaLayout> selectedIDsAsLayouts = new List<MeaLayout>();
            // An empty ID adds a null entry, so that position stays as a gap in the combined
            // layout. An ID for which the collection returns null is dropped entirely, so later
            // entries move up one place; e.g. IDs "A", "", "X" with X unregistered give [layout A,
            // null].
            foreach (string currId in selectedIDs)
            {
                if (currId == string.Empty)
                {
                    selectedIDsAsLayouts.Add(null);
                }
                else
                {
                    MeaLayout currLayout = layouts.GetPredefinedLayout(currId);
                    if (currLayout != null)
                    {
                        selectedIDsAsLayouts.Add(currLayout);
                    }
                }
            }

            return MeaLayout.GetCombinedLayout(
                selectedIDsAsLayouts,
                electrodeTypeFromMultiLinear,
                multiLinear, 
                name,
                arrayType,
                fixedOffset
            );
        }

        /// <summary>
        /// This and the following getters only forward to the collection built by Load, so they
        /// reflect whatever the last Load registered, including a Load that ended with errors.
        /// </summary>
        public MeaLayout GetDefaultMeaLayout()
        {
            return layouts.GetDefaultLayout();
        }

        public MeaLayout GetDefaultMeaLayout(DeviceID.EnAdapterType adapterType, int numberOfChannels)
        {
            return layouts.GetDefaultLayoutWithAdletInfo(adapterType, numberOfChannels);
        }

        public MeaLayout GetDefaultLinearLayout()
        {
            return layouts.GetDefaultLinearLayout();
        }

        public MeaLayout GetDefaultLayoutLayout()
        {
            return layouts.GetDefaultLayoutLayout();
        }

        public MeaLayout GetDefaultLayoutForChannels(int numChannels, bool isW14Plus2 = false)
        {
            return layouts.GetDefaultLayoutForChannels(numChannels, isW14Plus2);
        }

        /// <summary>
        /// Static and independent of Load: it builds a multi-linear layout with creation type
        /// "Linear" and a fixed value of 8 passed through to CreateMultiLinearLayout.
        /// </summary>
        public static MeaLayout GetDynamicWirelessLayout(
            bool valid,
            string name,
            string usageLabel,
            MultiLinearLayoutInfo multiLinear,
            bool withMultiWell
        )
        {
            return MeaLayout.CreateMultiLinearLayout(
                valid,
                multiLinear,
                name,
                usageLabel,
                "Linear",
                8,
                withMultiWell
            );
        }

        public MeaLayout GetPredefinedMeaLayoutFromID(string meaID)
        {
            return layouts.GetPredefinedLayout(meaID);
        }

        public List<(string meaId, string meaName, string usage)> GetAvailableMeaIDs(EnLayoutUsage layoutUsage)
        {
            return layouts.GetAvailableMeaIDs(layoutUsage);
        }

        public List<(string meaId, string meaName, string usage)> GetAvailableMeaIDsForChannels(int numChannels)
        {
            return layouts.GetAvailableMeaIDsForChannels(numChannels);
        }

        public List<(string meaId, string meaName, string usage)> GetAvailableLinearMeaIDs(EnLayoutUsage layoutUsage)
        {
            return layouts.GetAvailableLinearMeaIDs(layoutUsage);
        }

        public List<(string meaId, string meaName, string usage)> GetAvailableLayoutMeaIDs(EnLayoutUsage layoutUsage)
        {
            return layouts.GetAvailableLayoutMeaIDs(layoutUsage);
        }
    }
}
