/*
 * Marks an instrument class for MEF export under the ISolnenorSuiteInstrument contract. Being a
 * MetadataAttribute, its public properties become metadata entries under their property names.
 * Those names match IBranelorExtensionMetadata, so the host can read them through that interface.
 * AllowMultiple is false, so each class carries at most one. No property has a default here, so
 * unset strings are null and unset version numbers are 0.
 */
using System;
using System.ComponentModel.Composition;
using NorneMex.Core.Instruments.Contracts;

namespace NorneMex.Core.ExtensionDefinitions
{
    /// <summary>
    /// Exports an instrument plug-in as ISolnenorSuiteInstrument and carries its description as MEF metadata,
    /// which the host reads through <see cref="IBranelorExtensionMetadata"/>.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BranelorExtensionMetadataAttribute : ExportAttribute, IBranelorExtensionMetadata
    {
        /// <summary>
        /// Passing the contract type to ExportAttribute fixes the export contract. Plug-ins only
        /// set the named properties.
        /// </summary>
        public BranelorExtensionMetadataAttribute()
            : base(typeof(ISolnenorSuiteInstrument))
        {
        }

        public string UniqueName { get; set; }

        public string Description { get; set; }

        public string DisplayName { get; set; }

        public string DeviceCategory { get; set; }

        public string PaletteCategory { get; set; }

        /// <summary>
        /// This Guid is a string, not System.Guid, so it is not parsed or checked here.
        /// </summary>
        public string Guid { get; set; }

        public string OperationMode { get; set; }

        public int VersionMajor { get; set; }

        public int VersionMinor { get; set; }

        public int VersionPatchLevel { get; set; }

        public string VersionBuild { get; set; }

        public string ReleaseTag { get; set; }

        public string StatusTag { get; set; }

        public string Cardinality { get; set; }

        public string BundleName { get; set; }

        public string Author { get; set; }

        public string Copyright { get; set; }

        public string Url { get; set; }

        public string IconImagePath { get; set; }
    }
}
