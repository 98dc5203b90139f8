/*
 * Connects the video player to the host's sync mechanism as an analyzer extension. The constructor
 * creates the settings, the view model and a single sync in-port. LoadUI builds the view and hands
 * the view model the embedded replay host control. Incoming sync messages are routed to the view
 * model: Open sets the duration and file, Close closes the file, and TimeChanged moves the time
 * code. The public Send and Signal methods go the other way, raising messages on the instrument's
 * own sync in-port. Settings live in the base Settings property and are reached through a typed
 * wrapper.
 */
namespace ZalveZa
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Threading;
    using System.Xml.Linq;

    using CaldaNor;

    using NorneMex.Core;
    using NorneMex.Core.ExtensionDefinitions;
    using NorneMex.Core.Instruments.Accessories;
    using NorneMex.Core.Instruments.Contracts;
    using NorneMex.Core.Ports;
    using NorneMex.Core.Streams;
    using NorneMex.Utilities;

    [BranelorExtensionMetadata(
         UniqueName = "ZalveZa",
         Description = "Video Player for the video synchronization mechanism used by Tormera Instruments Ltd.",
         DisplayName = "Ci Video Player",
         DeviceCategory = "None",
         PaletteCategory = "Video",
         Guid = "83020D98-2C0F-4CA3-AB4A-F5C1C6BC59B4",
         OperationMode = "Analyzer",
         VersionMajor = 0,
         VersionMinor = 1,
         VersionPatchLevel = 1,
         VersionBuild = "0",
         ReleaseTag = "Public",
         StatusTag = "Standard",
         Cardinality = "Multiple",
         BundleName = "BranelorVideoPlayer",
         Author = "Example Devices GmbH",
         Copyright = "(c) 2015 Example Devices GmbH. All rights reserved.",
         Url = "http://www.devices.example",
         // Relative icon path
         IconImagePath = "Resources/ZalveZaIcon.png"
        )]
    public class VideoPlayer : InstrumentBase
    {
        #region Private Fields
        private VideoPlayerViewModel videoPlayerViewModel;
        #endregion

        #region Construction

        /// <summary>
        /// Creates the instrument with default settings, a view model bound back to this instance,
        /// and one sync in-port.
        /// </summary>
        public VideoPlayer()
        {
            // Goes through the typed property, so the new object is stored in the base Settings.
            VideoPlayerSettings = new VideoPlayerSettings();

            videoPlayerViewModel = new VideoPlayerViewModel(this);

            // The settings object describes the in-port's channel and later receives the port
            // created for it.
            var syncIn1 = new SyncChannelSettings();
            AddSyncInPort(syncIn1);
        }

        /// <summary>
        /// Registers a single-channel analysis in-port for the given channel settings, then gives
        /// those settings a reference to their port.
        /// </summary>
        private void AddSyncInPort(SyncChannelSettings s)
        {
            SyncPorts.AddSyncInPort(this, s, SyncPort.EnSyncChannelType.Single, SyncPort.EnSyncPortType.Analysis);
            // Must run after AddSyncInPort, because the port is looked up by these settings and
            // exists only once it is registered.
            s.SetOwnPort(SyncPorts.GetSyncInPort(s));
        }

        #endregion

        #region Protected and Private Methods

        /// <summary>
        ///     User Interface Loader
        /// </summary>
        protected override FrameworkElement LoadUI()
        {
            // Setting DataContext raises the view's DataContextChanged handler, which subscribes
            // the view to the view model's request events.
            var userInterface = new VideoPlayerUI {DataContext = videoPlayerViewModel};
            // The view model drives playback through the host control that lives inside the view,
            // so it gets the control only once the UI is loaded.
            videoPlayerViewModel.Player = userInterface.BHReplayWpfHost;
            return userInterface;
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Processing Incoming messages
        /// </summary>
        /// <param name="syncMessageEventArgs"> Incoming Event </param>
        public override void HandleSyncOutportMessage(SyncMessageEventArgs syncMessageEventArgs)
        {
            // Actions other than Open, Close and TimeChanged fall through and are ignored.
            switch (syncMessageEventArgs.SyncMessageAction)
            {
                case EnSyncMessageAction.Open:
                    // For Open, TimeRelative carries the duration and Filename the file to play.
                    videoPlayerViewModel.Duration = syncMessageEventArgs.TimeRelative;
                    videoPlayerViewModel.FilePath = syncMessageEventArgs.Filename;
                    break;
                case EnSyncMessageAction.Close:
                    videoPlayerViewModel.CloseFile();
                    break;
                case EnSyncMessageAction.TimeChanged:
                    videoPlayerViewModel.TimeCode = syncMessageEventArgs.TimeCode;
                    break;
            }
        }

        /// <summary>
        ///     Loads the settings from the Xml string.
        /// </summary>
        /// <param name="xmlSettingsNodeString">The XML settings node string.</param>
        /// <param name="pathToConfigFiles">The path to configuration files.</param>
        /// <returns></returns>
        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles)
        {
            VideoPlayerSettings lctmSettings;
            // The incoming string is a wrapper element; its first child node is re-serialized and
            // deserialized as the settings. A parse error throws, and a wrapper with no child
            // leaves FirstNode null, so the ToString call throws.
            var settingsResult =
            VideoPlayerSettings.FromXmlString(XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out lctmSettings);

            VideoPlayerSettings = lctmSettings;
            // The user-defined name from the loaded settings becomes the instrument's display
            // name.
            UserDefinedInstrumentName = VideoPlayerSettings.UserDefinedName;

            // The deserializer's result tuple is passed to the caller unchanged.
            return settingsResult;
        }

        public void SendVideoStarted()
        {
            // used to start sync process
            SyncPort syncPort = SyncPorts.GetSyncInPort();
            // The Open action carries neither a filename nor a time here.
            var smea = new SyncMessageEventArgs(syncPort, EnSyncMessageAction.Open);
            // No filename or time
            syncPort.OnEvtInPortMessage(smea);
        }

        /// <summary>
        /// Syncs to annotate event displays.
        /// </summary>
        /// <param name="tcFrame">The time code.</param>
        public void SynchronizeTimeToCurrentVideoFrame(int tcFrame)
        {
            SyncPort syncPort = SyncPorts.GetSyncInPort();
            // TimeInformation carries only the frame time code given by the caller.
            var smea = new SyncMessageEventArgs(syncPort, EnSyncMessageAction.TimeInformation);
            smea.TimeCode = tcFrame;
            syncPort.OnEvtInPortMessage(smea);
        }

        public void SignalUpdateEventDisplay(int timeCode, string annotation)
        {
            SyncPort syncPort = SyncPorts.GetSyncInPort();
            // MessageInformation pairs a time code with the annotation text, which is sent as
            // MessageName.
            var smea = new SyncMessageEventArgs(syncPort, EnSyncMessageAction.MessageInformation);
            smea.TimeCode = timeCode;
            smea.MessageName = annotation;
            syncPort.OnEvtInPortMessage(smea);
        }

       /// <summary>
       /// Typed view of the base Settings; the getter casts, and only this class can replace the
       /// object.
       /// </summary>
       public VideoPlayerSettings VideoPlayerSettings
        {
            get { return (VideoPlayerSettings)Settings; }
            private set { Settings = value; }
        }

        #endregion
    }
}
