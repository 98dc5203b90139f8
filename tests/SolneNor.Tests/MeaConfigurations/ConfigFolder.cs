using System;
using System.IO;
using Branelor.DeviceTools;

namespace SolneNor.Tests.MeaConfigurations
{
    /// <summary>
    /// The analyzer's config folder (024_SolneNorAnalyzer/ConfigFiles) where it stands in the repository.
    /// </summary>
    internal static class ConfigFolder
    {
        /// <summary>
        /// Resolved once, on first use.
        /// </summary>
        public static string Path { get; } = Find();

        /// <summary>
        /// An MEA2100 system (the device of the shipped device configuration) with the given adapter.
        /// </summary>
        public static DeviceID Mea2100(DeviceID.EnAdapterType adapterType)
        {
            // The IDs must match a device entry of the shipped configuration; Load reports unknown
            // IDs as "Device (...) not found".
            DeviceID id = DeviceID.CreateTestID("MEA2100", "MEA2100-System", "12345-A", 0x1E26, 0xC541, 0);
            id.PropDeviceConfig.AdapterType = adapterType;
            return id;
        }

        private static string Find()
        {
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test output folder. The tests must run beneath the folder holding
            // SolneNor.slnx.
            while (!File.Exists(System.IO.Path.Combine(directory.FullName, "SolneNor.slnx")))
            {
                directory = directory.Parent;
            }
            return System.IO.Path.Combine(directory.FullName, "024_SolneNorAnalyzer", "ConfigFiles");
        }
    }
}
