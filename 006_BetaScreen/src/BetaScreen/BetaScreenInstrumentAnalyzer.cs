/*
 * Declares the analyzer-mode variant of the Beta-Screen instrument for the host's extension
 * system. It adds no behaviour of its own: it differs from the experimenter variant only in its
 * metadata and in passing true, rather than false, to the shared base constructor.
 */
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments;
using NorneMex.Core.Instruments.Contracts;
using System.Windows;

namespace BetaScreen
{
    /// <summary>
    /// Cardinality Single and a distinct Guid and UniqueName keep this registration separate from
    /// the experimenter one, although both share the bundle name and display name.
    /// </summary>
    [BranelorExtensionMetadata(
    UniqueName = "BetaScreenInstrumentAnalyzer",
    Description = "Screening tool for research into Beta cell activity in islets of Langerhans",
    DisplayName = "Beta-Screen",
    DeviceCategory = "None",
    PaletteCategory = "General",
    Guid = "F1E2D3D9-A0A8-42AF-B684-FBEB0854EF10",
    OperationMode = "Analyzer",
    VersionMajor = 1, VersionMinor = 0, VersionPatchLevel = 0, VersionBuild = "0",
    ReleaseTag = "Public", StatusTag = "Standard", Cardinality = "Single",
    BundleName = "Beta-Screen",
    Author = "Example Instruments GmbH",
    Copyright = "(c) 2017 Example Instruments GmbH. All rights reserved.",
    Url = "http://www.instruments.example",
    IconImagePath = "Resources/BetaScreenIcon.png")]
    public class BetaScreenInstrumentAnalyzer : BetaScreenInstrumentBase
    {
        public BetaScreenInstrumentAnalyzer() : base(true) { }
    }
}
