/*
 * Locates plugin assemblies, loads them into one MEF catalog and reads which USB devices they
 * support. PluginAssemblySource derives a Plugins folder beside the main assembly location and
 * checks that each required file exists there, reporting a ResultTuple. SafeDirectoryCatalog loads
 * every top-level DLL of a folder, keeps assemblies that expose parts, and collects type-load and
 * bad-image errors as text. SupportedPluginDevices parses a bracketed, semicolon-separated list of
 * (vendor, product) pairs, delegating each pair to SupportedPluginDevice, and returns the results
 * as ushort tuples.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

using CaldaNor;

namespace GalteLio.PluginManagement
{
    /// <summary>
    /// Determines search path for BRANELOR plugins
    /// Plugins are searched in subdirectory Plugins (contained in main assembly folder)
    /// </summary>
    public class PluginAssemblySource
    {
        private const string PluginDirName = "Plugins";

        private string mainAssemblyLocation;
        /// <summary>
        /// Defaults to an empty list, so a null argument leaves no files to check and the check
        /// then only tests the folder.
        /// </summary>
        private readonly List<string> requiredPluginFiles = new List<string>();

        public PluginAssemblySource(string mainAssemblyLocation, List<string> requiredPluginFiles)
        {
            this.mainAssemblyLocation = mainAssemblyLocation;
            if (requiredPluginFiles != null)
            {
                // The caller's list object itself is kept, not copied, so later edits to it affect
                // later checks.
                this.requiredPluginFiles = requiredPluginFiles;
            }
        }

        public string BranelorPluginPath
        {
            get
            {
                // The trailing separator makes GetDirectoryName return the Plugins folder itself.
                // With location X, Combine gives X\Plugins\ and GetDirectoryName yields X\Plugins.
                string pluginPath = PluginDirName + Path.DirectorySeparatorChar;
                return Path.GetDirectoryName(Path.Combine(this.mainAssemblyLocation, pluginPath));
            }
        }

        private string BuildFullPath(string path)
        {
            return Path.Combine(this.BranelorPluginPath, path);
        }

        /// <summary>
        /// Fails first on a missing Plugins folder. Otherwise it fails if any required file is
        /// absent, listing each missing full path followed by a newline, and succeeds when none are
        /// missing, including when no files are required.
        /// </summary>
        public ResultTuple CheckBranelorPluginFiles1()
        {
            ResultTuple result;
            List<string> missingPluginFilesList = new List<string>();
            if (Directory.Exists(this.BranelorPluginPath))
            {
                this.AddMissingPluginFilesToList(missingPluginFilesList);
                if (missingPluginFilesList.Count > 0)
                {
                    string missingPluginFilesMessage;
                    // The single-file header has no trailing newline, so the one missing path
                    // follows the colon on the same line.
                    if (missingPluginFilesList.Count == 1)
                    {
                        missingPluginFilesMessage = "Plugin file not found:";
                    }
                    else
                    {
                        missingPluginFilesMessage = "The following plugin files were not found:\n";
                    }
                    foreach (string missingPluginFile in missingPluginFilesList)
                    {
                        missingPluginFilesMessage = missingPluginFilesMessage + missingPluginFile + "\n";
                    }
                    result = ResultTuple.CreateFailTuple(missingPluginFilesMessage);
                }
                else
                {
                    result = ResultTuple.CreateOkTuple();
                }
            }
            else
            {
                result = ResultTuple.CreateFailTuple("Plugin directory " + this.BranelorPluginPath + " not found");
            }
            return result;
        }

        /// <summary>
        /// For each required file that does not exist, appends its full path under the Plugins
        /// folder, not the bare name.
        /// </summary>
        private void AddMissingPluginFilesToList(List<string> missingPluginFileList)
        {
            foreach (string requiredPluginFileName in this.requiredPluginFiles)
            {
                string pluginFileInBranelorPluginPath = this.BuildFullPath(requiredPluginFileName);
                if (File.Exists(pluginFileInBranelorPluginPath))
                {
                    continue;
                }

                missingPluginFileList.Add(pluginFileInBranelorPluginPath);
            }
        }
    }

    /// <summary>
    /// Catalog of BRANELOR plugins
    /// </summary>
    public class SafeDirectoryCatalog : ComposablePartCatalog
    {
        private readonly AggregateCatalog catalog;

        public string ErrorString { get; private set; }

        public SafeDirectoryCatalog(string directory)
        {
            // Only DLLs directly in the folder are considered. A missing folder raises an
            // exception outside the per-file try, so the constructor fails.
            IEnumerable<string> files = Directory.EnumerateFiles(directory, "*.dll", SearchOption.TopDirectoryOnly);

            this.catalog = new AggregateCatalog();

            foreach (var file in files)
            {
                try
                {
                    var asmCat = new AssemblyCatalog(file);

                    //Force MEF to load the plugin and figure out if there are any exports
                    // good assemblies will not throw the RTLE exception and can be added to the catalog
                    if (asmCat.Parts.Any())
                    {
                        // Assemblies that load but expose no parts are left out of the catalog.
                        this.catalog.Catalogs.Add(asmCat);
                    }
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // ErrorString stays null until the first failure, so null means no DLL raised
                    // either of these two exceptions.
                    if (this.ErrorString == null)
                    {
                        this.ErrorString = string.Empty;
                    }
                    foreach (var loaderException in ex.LoaderExceptions)
                    {
                        // Each loader message ends with a newline, so two failing types add two
                        // lines.
                        this.ErrorString += loaderException.Message;
                        this.ErrorString += "\n";
                    }
                }
                catch (BadImageFormatException ex)
                {
                    if (this.ErrorString == null)
                    {
                        this.ErrorString = string.Empty;
                    }
                    // Bad-image messages get no trailing newline, so a following message runs on
                    // directly after this one.
                    this.ErrorString += ex.Message;
                }
            }
        }

        public override IQueryable<ComposablePartDefinition> Parts
        {
            get
            {
                // Queries are served from the aggregate filled in the constructor; DLLs added to
                // the folder later are not picked up.
                return this.catalog.Parts;
            }
        }
    }

    internal class SupportedPluginDevice
    {
        /// <summary>
        /// Matches "(vendor, product)" with optional whitespace around every token. Each id is hex
        /// digits with an optional 0x or 0X prefix, and the prefix is captured together with the
        /// digits.
        /// </summary>
        private readonly Regex deviceStringFormat = new Regex(@"^\s*\(\s*(?<vendorID>(0[xX])?[0-9a-fA-F]+)\s*,\s*(?<productID>(0[xX])?[0-9a-fA-F]+)\s*\)\s*$", RegexOptions.Compiled);

        /// <summary>
        /// Both ids are set only when the pattern matches and both parse; on any failure the ids
        /// stay unchanged and false is returned.
        /// </summary>
        public bool TryCreateFromSupportedDeviceString(string singleSupportedDeviceString)
        {
            Match supportedDeviceParameters = deviceStringFormat.Match(singleSupportedDeviceString);

            if (supportedDeviceParameters.Success)
            {
                var vendorIDString = supportedDeviceParameters.Groups["vendorID"].Value;
                var productIDString = supportedDeviceParameters.Groups["productID"].Value;

                if (TryParseUsbID(vendorIDString, out var vendorID) &&
                    TryParseUsbID(productIDString, out var productID))
                {
                    this.VendorID = vendorID;
                    this.ProductID = productID;
                    return true;
                }
            }
            return false;
        }

        private static bool TryParseUsbID(string stringToParse, out ushort usbID)
        {
            // Prefixed ids are parsed as hex and unprefixed ones as decimal. For example, "0x0123"
            // gives 291, "0123" gives 123, and "ab" matches the pattern but fails here. Values
            // above 0xFFFF or 65535 fail the ushort parse.
            if (stringToParse.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
            {
                stringToParse = stringToParse.Substring(2);
                return (ushort.TryParse(stringToParse, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out usbID));
            }
            else
            {
                return (UInt16.TryParse(stringToParse, out usbID));
            }
        }

        public ushort VendorID { get; set; }
        public ushort ProductID { get; set; }
    }

    /// <summary>
    /// Check if devices connected by usb are supported by Plugins using SupportedDevices Info in Plugin.dll
    /// Supported device format is [(0x0123, 0x4567);(0x7890,0xabcd);(0x0123, 0x4567)]
    /// </summary>
    public class SupportedPluginDevices
    {
        /// <summary>
        /// Nothing clears this list, so each further Deserialize call appends to the devices
        /// already held.
        /// </summary>
        private List<SupportedPluginDevice> deviceList;

        public SupportedPluginDevices()
        {
            this.deviceList = new List<SupportedPluginDevice>();
        }

        /// <summary>
        /// Returns the pairs only when every entry parsed; if any entry failed, the result is empty
        /// even though the good entries were stored. For example, "[(0x0123,
        /// 0x4567);(0x7890,0xabcd)]" gives (291, 17767) and (30864, 43981).
        /// </summary>
        public List<Tuple<ushort, ushort>> GetSupportedDevices(string supportedDevices)
        {
            List<Tuple<ushort, ushort>> supportedDeviceList = new List<Tuple<ushort, ushort>>();

            if (Deserialize(supportedDevices))
            {
                foreach (SupportedPluginDevice device in this.deviceList)
                {
                    supportedDeviceList.Add(Tuple.Create<ushort, ushort>(device.VendorID, device.ProductID));
                }
            }

            return supportedDeviceList;
        }

        private bool TryAddDevice(string singleSupportedDeviceString)
        {
            SupportedPluginDevice deviceToAdd = new SupportedPluginDevice();

            if (deviceToAdd.TryCreateFromSupportedDeviceString(singleSupportedDeviceString))
            {
                this.deviceList.Add(deviceToAdd);
                return true;
            }

            return false;
        }

        public bool Deserialize(string deviceListString)
        {
            // List of supported devices must start with "[" and end with "]"
            // everything between "[" and "]" is split on ";" resulting in single device descriptions
            // a single device description must be in a format of "(0x1234, 0x5325)"
            if (deviceListString == null)
            {
                return false;
            }

            if (!deviceListString.StartsWith("["))
            {
                return false;
            }

            if (!deviceListString.EndsWith("]"))
            {
                return false;
            }

            // Rejects inner text shorter than five characters, the length of the shortest pair
            // such as (1,2); "[]" fails here.
            if (deviceListString.Length - 2 < 5)
            {
                return false;
            }

            deviceListString = deviceListString.Substring(1, deviceListString.Length - 2);

            // A trailing or doubled ';' yields an empty piece that fails the pattern and makes the
            // whole result false.
            string[] singleSupportedDeviceStrings = deviceListString.Split(';');

            bool supportedDevicesCreatedSuccessfully = true;

            foreach (var singleSupportedDeviceString in singleSupportedDeviceStrings)
            {
                // Parsing continues after a failure, so valid entries are still added to the list.
                if (!TryAddDevice(singleSupportedDeviceString))
                {
                    supportedDevicesCreatedSuccessfully = false;
                }
            }

            return supportedDevicesCreatedSuccessfully;
        }

    }
}
