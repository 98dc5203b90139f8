namespace NorneMex.Core.ExtensionDefinitions
{
    /// <summary>
    /// Description of an instrument plug-in, as the host reads it from the MEF metadata of the export
    /// (ExportFactory&lt;ISolnenorSuiteInstrument, IBranelorExtensionMetadata&gt;).
    /// The plug-ins set it with <see cref="BranelorExtensionMetadataAttribute"/>.
    /// </summary>
    public interface IBranelorExtensionMetadata
    {
        /// <summary>
        /// Every member needs a same-named, same-typed property on the export's metadata, because
        /// MEF looks the values up by these names.
        /// </summary>
        string UniqueName { get; }

        string Description { get; }

        string DisplayName { get; }

        /// <summary>
        /// DeviceCategory, PaletteCategory, OperationMode and Cardinality are plain strings.
        /// ExtensionEnumerations defines their text forms.
        /// </summary>
        string DeviceCategory { get; }

        string PaletteCategory { get; }

        string Guid { get; }

        string OperationMode { get; }

        int VersionMajor { get; }

        int VersionMinor { get; }

        int VersionPatchLevel { get; }

        string VersionBuild { get; }

        string ReleaseTag { get; }

        string StatusTag { get; }

        string Cardinality { get; }

        string BundleName { get; }

        string Author { get; }

        string Copyright { get; }

        string Url { get; }

        string IconImagePath { get; }
    }
}
