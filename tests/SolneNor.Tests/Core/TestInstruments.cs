/*
 * Test helpers that build InstrumentIdentifier values from one fixed set of plug-in metadata, and
 * a StreamID or StreamSettings bound to such an instrument, so that all tests start from the same
 * identities.
 */
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Streams;

namespace SolneNor.Tests.Core
{
    /// <summary>
    /// Instrument identities as the host makes them from a plug-in's metadata, and streams of those instruments.
    /// </summary>
    internal static class TestInstruments
    {
        /// <summary>
        /// Each call builds identical metadata, so identifiers differ only in the instance number;
        /// tests rely on this when they compare Equals with EqualsWithoutInstance.
        /// </summary>
        public static InstrumentIdentifier Explorer(int instance = 1)
        {
            var metadata = new BranelorExtensionMetadataAttribute
            {
                UniqueName = "RawDataExplorer",
                DisplayName = "Raw Data Explorer",
                DeviceCategory = "DataSource",
                PaletteCategory = "Data Sources",
                Guid = "1BACC09C-E694-4950-9498-1EA1019D7F49",
                VersionMajor = 1,
                VersionMinor = 6,
                VersionPatchLevel = 0,
                VersionBuild = "0"
            };
            return new InstrumentIdentifier(metadata, instance);
        }

        public static StreamID Stream(InstrumentIdentifier source, EnStreamType type, EnStreamSpecificType specificType, string name)
        {
            var streamID = new StreamID(type, specificType, name);
            // Binding the source instrument after construction is what lets Equals tell a placed
            // StreamID from an unplaced one.
            streamID.SetSourceInstrument(source);
            return streamID;
        }

        /// <summary>
        /// Builds the same StreamID as Stream, but inside StreamSettings with the last constructor
        /// argument false, the form that ProgressHandler takes.
        /// </summary>
        public static StreamSettings Settings(InstrumentIdentifier source, EnStreamType type, EnStreamSpecificType specificType, string name)
        {
            var settings = new StreamSettings(type, specificType, name, false);
            settings.StreamID.SetSourceInstrument(source);
            return settings;
        }
    }
}
