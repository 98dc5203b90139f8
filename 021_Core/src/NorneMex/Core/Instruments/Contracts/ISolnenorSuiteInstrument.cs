using CaldaNor;

using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Ports;
using NorneMex.Utilities;
using System.Windows;
using static NorneMex.Core.Instruments.Accessories.VisualAppearance;

namespace NorneMex.Core.Instruments.Contracts
{
    /// <summary>
    /// An instrument plug-in as the host sees it: exported with BranelorExtensionMetadataAttribute,
    /// implemented by InstrumentBase.
    /// </summary>
    public interface ISolnenorSuiteInstrument
    {
        /// <summary>
        /// Identification of this instrument instance.
        /// </summary>
        InstrumentIdentifier ID { get; }

        /// <summary>
        /// User defined name of the instrument.
        /// </summary>
        string UserDefinedInstrumentName { get; }

        /// <summary>
        /// Current settings of the instrument.
        /// </summary>
        InstrumentSettings Settings { get; set; }

        /// <summary>
        /// Data and trigger ports of the instrument.
        /// </summary>
        ConnectionPorts Ports { get; set; }

        /// <summary>
        /// Synchronization ports of the instrument.
        /// </summary>
        SynchronizationPorts SyncPorts { get; set; }

        /// <summary>
        /// Graphical representation of the instrument.
        /// </summary>
        FrameworkElement UI { get; }

        ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles);

        /// <summary>
        /// Builds the ID from plug-in metadata and an instance number. InstrumentBase also stamps
        /// the ID into every data out-port stream.
        /// </summary>
        void SetID(IBranelorExtensionMetadata metadata, int instance);

        /// <summary>
        /// Replaces the whole ID. InstrumentBase restamps the out-port streams with it as well.
        /// </summary>
        void SetID(InstrumentIdentifier instrumentID);

        void OpenUI();

        /// <summary>
        /// Last call in the instrument's life. Resources are released here.
        /// </summary>
        void OnRemove();

        /// <summary>
        /// Returns one Instrument XML element holding the version, ID, instrument data and
        /// settings. InstrumentBase returns an empty string when the data or settings fail to
        /// parse.
        /// </summary>
        string GetXmlString();

        string GetSettingsHtmlString();

        ResultTuple SetDataFromXmlString(string instrumentDataString);

        void SetGlobalEnvironment(GlobalEnvironment globalEnvironment);

        void SetUserDefinedName(string userDefinedInstrumentName);

        void ThemeChanged(Theme oldTheme, Theme newTheme);
    }
}
