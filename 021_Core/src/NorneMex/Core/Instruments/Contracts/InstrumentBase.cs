using CaldaNor;

using NorneMex.Core.Instruments.Accessories;
using static NorneMex.Core.Instruments.Accessories.VisualAppearance;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Ports;
using System;
using System.Diagnostics;
using System.Linq;
using NorneMex.Utilities;
using System.Windows;
using System.Xml.Linq;

namespace NorneMex.Core.Instruments.Contracts
{
    /// <summary>
    /// Base for instrument plug-ins. It keeps the ID, ports, settings and the lazily built UI, and
    /// serializes them as one Instrument XML element. Subclasses supply LoadUI and
    /// SetSettingsFromXmlString.
    /// </summary>
    public abstract class InstrumentBase : ISolnenorSuiteInstrument
    {
        private FrameworkElement ui = null;

        /// <summary>
        /// Version of the instrument's interface. RECOMMENDATION: Should equal 2 to avoid rendering issues.
        /// </summary>
        public int Version { get; protected set; } = 2;

        /// <summary>
        /// A collection of current MC#Card's configurations, subjected to updates caused by instrument's configurations changes.
        /// Comprises the settings that govern MC#Card itself and also its selected peripheral devices, if applicable.
        /// </summary>
        public GlobalEnvironment GlobalEnvironment { get; set; }

        /// <summary>
        /// A set of properties perpetual in nature, used to differentiate between instances of instruments, specify
        /// instrument's LibraryPalette category or DeviceCategory.
        /// </summary>
        public InstrumentIdentifier ID { get; private set; } = null;

        /// <summary>
        /// User defined name which might be used in epy file headers.
        /// </summary>
        public string UserDefinedInstrumentName { get; protected set; }

        /// <summary>
        /// Holds instrument's current settings.
        /// </summary>
        public InstrumentSettings Settings { get; set; }

        /// <summary>
        /// Holds instrument's connection ports, over which plug-in instrument receives computational demands from MC_Rack.
        /// Included are gateways for inter instrumental communication, as well as for amplifier input/output signals flow.
        /// </summary>
        public ConnectionPorts Ports { get; set; } = new ConnectionPorts();

        /// <summary>
        /// Holds instrument's synchronization ports, used for passage of actual timestamps between synced instruments.
        /// </summary>
        public SynchronizationPorts SyncPorts { get; set; } = new SynchronizationPorts();

        /// <summary>
        /// Instrument's graphical representation.
        /// Its type is expected to match the Version.
        /// </summary>
        public FrameworkElement UI
        {
            get
            {
                // The UI is built on first access and kept until HandleUiWindowClose reports the
                // node deleted. The next access then builds a new one.
                if (ui == null)
                    ui = LoadUI();

                return ui;
            }
        }

        protected InstrumentBase()
        {
        }

        /// <summary>
        /// Restores the instrument's settings from their XML representation.
        /// </summary>
        /// <param name="xmlSettingsNodeString">XML string of the settings node</param>
        /// <param name="pathToConfigFiles">Path to the configuration files</param>
        /// <returns>Performance status</returns>
        public abstract ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles);

        /// <summary>
        /// Creates the instrument's graphical representation.
        /// </summary>
        /// <returns>The UI element of the instrument</returns>
        protected abstract FrameworkElement LoadUI();

        /// <summary>
        /// Meant to receive useful attributes from plug-in provider, so as instruments ID gets established.
        /// </summary>
        /// <param name="metadata">Identification and descriptive properties</param>
        /// <param name="instance">Unique number that differentiates between instrument's instances</param>
        public void SetID(IBranelorExtensionMetadata metadata, int instance)
        {
            // Ports must be in place before SetID. Out-ports added later do not get this ID
            // stamped into their StreamID.
            ID = new InstrumentIdentifier(metadata, instance);

            foreach (DataOutPort port in Ports.GetDataOutPorts())
            {
                port.OutPortStreamSettings.StreamID.SetSourceInstrument(ID);
            }
        }

        /// <summary>
        /// Updates ID by setting the new Instance ID.
        /// </summary>
        /// <param name="instrumentID">New unique instance ID.</param>
        public void SetID(InstrumentIdentifier instrumentID)
        {
            ID = instrumentID;

            // Out-port streams are restamped, so their StreamID names the new ID.
            foreach (DataOutPort port in Ports.GetDataOutPorts())
            {
                port.OutPortStreamSettings.StreamID.SetSourceInstrument(ID);
            }
        }

        /// <summary>
        /// Called by MC_Rack when the user closes the instrument's UI window.
        /// </summary>
        /// <param name="nodeDeleted">MC_Rack passes instructions on, whether or not the UI instance will be destroyed</param>
        public void HandleUiWindowClose(bool nodeDeleted)
        {
            // Precondition: Settings is not null.
            Settings.IsInstrumentWindowOpen = false;
            // The hook runs before the UI reference is dropped, so an override can still reach the
            // existing UI.
            UiWindowClosing();

            // The UI is discarded only when the node is deleted. Otherwise the same element is
            // reused when the window opens again.
            if (nodeDeleted)
                ui = null;
        }

        /// <summary>
        /// Called by MC_Rack when user requests a new UI window for the instrument (most likely at double-click).
        /// </summary>
        public void OpenUI()
        {
            DoOpenUI();
        }

        /// <summary>
        /// Called by MC_Rack last time during instrument's life. 
        /// Helps release unmanaged resources which otherwise would not get used by break-off CLR domains
        /// (ie. milliseconds after device connection loss, or after the user deleted the instrument).
        /// </summary>
        public void OnRemove()
        {
            DoHandleRemove();
        }

        protected virtual void UiWindowClosing() { }

        /// <summary>
        /// Four elements string construction. Version, ID string, Instrument data string and Instrument settings string.
        /// </summary>
        /// <returns>Concatenated instrument's settings</returns>
        public string GetXmlString()
        {
            const string Instrument = "Instrument";
            const string Instrument_Data = "InstrumentData";
            const string Setting = "Settings";

            // Result shape: <Instrument Version="2"> followed by the ID element,
            // <InstrumentData>…</InstrumentData> and <Settings>…</Settings>.
            var doc = new XElement(Instrument);
            doc.Add(new XAttribute("Version", Version.ToString()));
            // ID must be set before serializing. Its XML is parsed outside the try, so an error
            // there propagates instead of producing an empty string.
            doc.Add(XElement.Parse(ID.GetXmlString()));

            // Both strings are fetched before the try, so exceptions from these calls reach the
            // caller.
            string instrumentDataString = GetInstrumentXmlString(); //virtual method
            string settingsString = Settings.GetXmlString(); //abstract method

            try
            {
                var instDat = new XElement(Instrument_Data);
                doc.Add(instDat);
                // The wrapper element is added even for an empty string, giving <InstrumentData
                // />. A null string is not skipped: Parse throws, and the method returns an empty
                // string.
                if (instrumentDataString != string.Empty)
                {
                    var instrumentDataElement = XElement.Parse(instrumentDataString);
                    instDat.Add(instrumentDataElement);
                }

                var settingsElement = new XElement(Setting);
                doc.Add(settingsElement);
                if (settingsString != string.Empty)
                {
                    var set = XElement.Parse(settingsString);
                    settingsElement.Add(set);
                }

                return doc.ToString();
            }
            catch (Exception e)
            {
                Trace.TraceError(e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// HTML snippet describing measurement settings specific for plug-in instrument. 
        /// Will be stored along with recorded data into a resulting .epy file upon recording end.
        /// </summary>
        /// <returns>An html snippet as a part of epy information tab</returns>
        public virtual string GetSettingsHtmlString()
        {
            return string.Empty;
        }

        /// <summary>
        /// If the plug-in uses instrument specific data, they would be returned to be saved within .lorrevex file 
        /// and appear back at hand and replace the default instance via SetDataFromXmlString method.
        /// </summary>
        /// <returns>Instrument specific XML string</returns>
        public virtual string GetInstrumentXmlString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Called during from file restoring process, gets called instead of default constructor
        /// </summary>
        /// <param name="instrumentDataString">Instrument specific string stored within .lorrevex file</param>
        /// <returns>Performance status</returns>
        public virtual ResultTuple SetDataFromXmlString(string instrumentDataString)
        {
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// MC_Rack periodically updates global environment which holds information about connected hardware.
        /// </summary>
        /// <param name="globalEnvironment">Branelor device configuration</param>
        public void SetGlobalEnvironment(GlobalEnvironment globalEnvironment)
        {
            // Keeps what Copy() returns, not the caller's instance. A null argument throws.
            GlobalEnvironment = globalEnvironment.Copy();
        }

        /// <summary>
        /// Called whenever user requests to change plug-in's name.
        /// </summary>
        /// <param name="userDefinedInstrumentName">Alias to be used for identification purposes during measurement processing</param>
        public void SetUserDefinedName(string userDefinedInstrumentName)
        {
            // The name is stored before the hook runs, so overrides see the new value.
            UserDefinedInstrumentName = userDefinedInstrumentName;
            HandleUserDefinedInstrumentNameChanged();
        }

        /// <summary>
        ///      MC_Rack's theme conforms to a visual settings of Windows OS. Instrument is given a chance to respond.
        /// </summary>
        /// <param name="oldTheme">Previous theme, NotSet, if unknown.</param>
        /// <param name="newTheme">Current theme, NotSet, if unknown.</param>
        public virtual void ThemeChanged(Theme oldTheme, Theme newTheme)
        {

        }
        /// <summary>
        /// Called when UserDefinedInstrumentName changes.
        /// </summary>
        protected virtual void HandleUserDefinedInstrumentNameChanged() { }

        /// <summary>
        /// MC_Rack describes this step as a typical place for loading and setting up the UI of instrument's type: 
        /// i.e. Drawing size proportions, disabling buttons or drawing curves.
        /// </summary>
        protected virtual void DoOpenUI()
        {

        }

        /// <summary>
        /// This step is expected to release allocated unmanaged memory, stop services, close connections etc.
        /// </summary>
        protected virtual void DoHandleRemove()
        {

        }

        /// <summary>
        /// Called when a synchronization message is sent through one of the sync outports. Can be overridden.
        /// This function is called for every instrument in the signal chain that is connected to the sender.
        /// Use if you want to mark instrument UI sync property to true
        /// </summary>
        /// <param name="syncMessageEventArgs"></param>
        public virtual void HandleSyncOutportMessage(SyncMessageEventArgs syncMessageEventArgs)
        {

        }

        /// <summary>
        /// Called when a synchronization message is sent through one of the sync outports. Can be overridden.
        /// This function is called only for the single instrument towards which the trigger message was sent.
        /// </summary>
        /// <param name="syncMessageEventArgs"></param>
        public virtual void HandleSyncInportMessage(SyncMessageEventArgs syncMessageEventArgs)
        {

        }

        /// <summary>
        /// Sets full info stream label for given <see cref="NorneMex.Core.Streams.StreamSettings"/>
        /// </summary>
        /// <param name="streamSettings"><see cref="NorneMex.Core.Streams.StreamSettings"/> to assign infostream label to</param>
        protected void SetInfoStreamLabel(NorneMex.Core.Streams.StreamSettings streamSettings)
        {
            // Example: ID label "Filter", user name "Left", stream "Out" and source instance 2
            // give "Filter;Left; Out2". Without a user name the label is "Filter Out2".
            string userText = string.Empty;
            if (!string.IsNullOrEmpty(UserDefinedInstrumentName))
                userText += ";" + UserDefinedInstrumentName + ";";
            string sourceInstrument = String.Format("{0}{1} {2}", ID.GetLabel(),
                userText, streamSettings.StreamID.Name);
            if (streamSettings.StreamID.SourceInstrumentID != null)
                sourceInstrument += streamSettings.StreamID.SourceInstrumentID.Instance;
            streamSettings.InfoStream.Label = sourceInstrument;
        }
    }
}
