/*
 * Applies a cross-channel operation per electrode array to offline electrode raw data and forwards
 * the results on the electrode output port. Layout changes from the input port go through
 * SetCrossChannelOperationDictionary, which rebuilds three things: the persisted per-array
 * settings, the headstage offsets, and the runtime operation dictionary keyed by serial number or
 * array name. GetSerialNumber and GetArrayIndex convert between that key and an array index using
 * the current in-port layout. Packets from continuous processing and from explorer playback both
 * run through every array's operation under arrayChangeLock, and the merged chunks go out under
 * the output stream ID. The same lock guards switching the selected array, so that switch never
 * overlaps packet processing.
 */
namespace MellaNo.SolneRia
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Xml.Linq;
    using CommonInstruments.CommonCrossChannelInstrument;
    using BranelorDisplayControls.DataDisplayAnalyzer;
    using WelraTra.Helper;
    using NorneMex.Core.ExtensionDefinitions;
    using NorneMex.Core.Instruments.Accessories;
    using static NorneMex.Core.Instruments.Accessories.VisualAppearance;
    using NorneMex.Core.Ports;
    using NorneMex.Core.Streams;
    using Branelor.DataStream;
    using Branelor.DeviceTools;
    using Branelor.MeaConfigurations;
    using CaldaNor;

    /// <summary>
    /// Offline cross-channel instrument plugin implementation.
    /// </summary>
    [BranelorExtensionMetadata(
         UniqueName = "OfflineCrossChannelInstrument",
         Description = "Offline instrument to execute cross-channel operations on electrode raw data",
         DisplayName = "Cross-Channel",
         DeviceCategory = "None",
         PaletteCategory = "General",
         Guid = "CC76C9B6-E5EE-4293-B463-3E6CA6CE4E95",
         OperationMode = "Analyzer",
         VersionMajor = 1,
         VersionMinor = 0,
         VersionPatchLevel = 0,
         VersionBuild = "0",
         ReleaseTag = "Public",
         StatusTag = "Standard",
         Cardinality = "Multiple",
         BundleName = "MellaNo",
         Author = "Sample Vendor",
         Copyright = "(c) 2016 Sample Vendor. All rights reserved.",
         Url = "http://www.vendor.example",
         IconImagePath = "Resources/OfflineCrossChannelInstrumentIcon.png")]
    public partial class OfflineCrossChannelInstrument : CrossChannelInstrumentBase
    {
        #region fields
        /// <summary>
        /// Lock object for changing electrode arrays.
        /// </summary>
        private object arrayChangeLock;
        #endregion

        #region properties

        /// <inheritdoc />
        protected override CrossChannelOperationType GetCrossChannelOperationSettings(int arrayIndex)
        {
            // Multilinear layouts are keyed by headstage serial number. The null-conditional
            // yields null when no input stream is connected, and null is not greater than 1, so
            // that case reaches the first-value fallback.
            if (this.GetInPortStreamSettings()?.MeaLayout.MultiWellInfo.MultiLinearLayoutInfo != null)
            {
                var multilinearArrayName = this.GetInPortStreamSettings().MeaLayout.GetMultiwellArrayNameFromArrayIndex(arrayIndex);
                // Only names that pass the headstage serial check get an entry in
                // SetCrossChannelDictionary. Any other name skips this lookup and falls through to
                // the first-value fallback below.
                if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(multilinearArrayName))
                {
                    return this.crossChannelOperationsPerArray[multilinearArrayName];
                }
            }
            else if (this.GetInPortStreamSettings()?.MeaLayout.GetNumberOfArrays() > 1)
            {
                // Multi-well layouts are keyed by array name, matching the keys
                // SetCrossChannelDictionary builds via GetSerialNumber.
                var multilinearArrayName = this.GetInPortStreamSettings().MeaLayout.GetArrayNameFromArrayIndex(arrayIndex);
                return this.crossChannelOperationsPerArray[multilinearArrayName];
            }

            // Single-array layouts hold exactly one operation, so the first value is the answer.
            // Multilinear names that failed the serial check also end up here.
            return this.crossChannelOperationsPerArray.Values.First();
        }

        /// <inheritdoc />
        protected override string GetSerialNumber(int arrayIndex)
        {
            // Mirrors the branch order of GetCrossChannelOperationSettings, so a serial number
            // obtained here looks up the same operation there.
            if (this.GetInPortStreamSettings()?.MeaLayout.MultiWellInfo.MultiLinearLayoutInfo != null)
            {
                return this.GetInPortStreamSettings().MeaLayout.GetMultiwellArrayNameFromArrayIndex(arrayIndex);
            }

            if (this.GetInPortStreamSettings()?.MeaLayout.GetNumberOfArrays() > 1)
            {
                return this.GetInPortStreamSettings().MeaLayout.GetArrayNameFromArrayIndex(arrayIndex);
            }

            // For a single array, SetCrossChannelOperationDictionary keys the settings dictionary
            // by the layout's MeaID, so this first key is effectively the MeaID.
            return this.CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray.Keys.First();
        }

        /// <inheritdoc />
        protected override int GetArrayIndex(string serialNumber)
        {
            // Linear search that inverts GetSerialNumber by comparing its result for each index.
            // For example, if the serial matches at index 2, the method returns 2.
            if (this.GetInPortStreamSettings()?.MeaLayout.MultiWellInfo.MultiLinearLayoutInfo != null)
            {
                // The bound is the number of multilinear entries, not GetNumberOfArrays, so every
                // multilinear name is searched.
                for (int i = 0; i < this.GetInPortStreamSettings().MeaLayout.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear.Count; i++)
                {
                    if (this.GetSerialNumber(i) == serialNumber)
                    {
                        return i;
                    }
                }
            }
            else if (this.GetInPortStreamSettings()?.MeaLayout.GetNumberOfArrays() > 1)
            {
                for (int i = 0; i < this.GetInPortStreamSettings().MeaLayout.GetNumberOfArrays(); i++)
                {
                    if (this.GetSerialNumber(i) == serialNumber)
                    {
                        return i;
                    }
                }
            }
            else
            {
                // With a single array or no input stream, every serial number maps to index 0
                // without any comparison.
                return 0;
            }

            // Reached only when a multilinear or multi-well search finds no match; callers receive
            // -1.
            return -1;
        }
        #endregion

        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="OfflineCrossChannelInstrument"/> class.
        /// </summary>
        public OfflineCrossChannelInstrument()
        {
            // Set before anything else so that the base-class setup below sees the instrument as
            // offline.
            this.isOfflineInstrument = true;

            this.InitializeStreams();
            // Starts with default settings. SetSettingsFromXmlString later replaces them when a
            // saved configuration is loaded.
            this.Settings = new CrossChannelInstrumentSettings();

            // The view model takes this instance, so the streams and settings above are created
            // first.
            this.crossChannelInstrumentViewModel = new OfflineCrossChannelInstrumentViewModel(this);
            // Guards crossChannelOperationsPerArray while packets are processed and while the
            // selected array changes.
            this.arrayChangeLock = new object();
        }
        #endregion

        #region methods
        /// <inheritdoc />
        public override ResultTuple SetSettingsFromXmlString(string xmlString, string pathToConfigFiles)
        {
            // The XML wraps the settings in an outer element, so only its first child node is
            // deserialized.
            ResultTuple result = CrossChannelInstrumentSettings.FromXmlString(XElement.Parse(xmlString).FirstNode.ToString(), out CrossChannelInstrumentSettings instrumentSettings);
            // The settings are assigned whatever the returned result says; the caller decides what
            // to do with a failed result.
            this.CrossChannelInstrumentSettings = instrumentSettings;

            // The user-defined name is kept both on the instrument and, when the view model
            // exists, on the view model.
            this.UserDefinedInstrumentName = this.CrossChannelInstrumentSettings.UserDefinedName;

            if (this.crossChannelInstrumentViewModel != null)
            {
                this.crossChannelInstrumentViewModel.UserDefinedInstrumentName = this.CrossChannelInstrumentSettings.UserDefinedName;
            }

            return result;
        }

        /// <inheritdoc />
        protected override FrameworkElement LoadUI()
        {
            var offlineCrossChannelInstrumentUI = new OfflineCrossChannelInstrumentUI();
            // Clearing the DataContext first means the assignment below always changes the value,
            // so WPF rebinds even when the same view model was set before.
            offlineCrossChannelInstrumentUI.DataContext = null;
            offlineCrossChannelInstrumentUI.DataContext = this.crossChannelInstrumentViewModel;
            // Each display gets its own view model, and its focused channel is reset so a new
            // window starts without a stale focus.
            offlineCrossChannelInstrumentUI.InputOfflineDataDisplay.DataContext = ((OfflineCrossChannelInstrumentViewModel)this.crossChannelInstrumentViewModel).InputOfflineDataDisplayVM;
            ((OfflineCrossChannelInstrumentViewModel)this.crossChannelInstrumentViewModel).InputOfflineDataDisplayVM.ResetFocusedChannel();
            offlineCrossChannelInstrumentUI.OutputOfflineDataDisplay.DataContext = ((OfflineCrossChannelInstrumentViewModel)this.crossChannelInstrumentViewModel).OutputOfflineDataDisplayVM;
            ((OfflineCrossChannelInstrumentViewModel)this.crossChannelInstrumentViewModel).OutputOfflineDataDisplayVM.ResetFocusedChannel();

            return offlineCrossChannelInstrumentUI;
        }

        /// <inheritdoc />
        public override void ThemeChanged(Theme oldTheme, Theme newTheme)
        {
            // Theme handling lives entirely in the view model.
            this.crossChannelInstrumentViewModel.ThemeChanged(oldTheme, newTheme);
        }

        /// <summary>
        /// Sets the cross-channel operation dictionary according to the current layout.
        /// </summary>
        /// <param name="meaLayout">The mea layout. Passed if available, otherwise null.</param>
        private void SetCrossChannelOperationDictionary(MeaLayout meaLayout)
        {
            // Without a layout, all three dictionaries keep their current contents.
            if (meaLayout == null)
            {
                return;
            }

            // The flags IsMultiLinearLayout and IsMultiWellLayout still describe the previous
            // layout here, because they are only overwritten after this branch. That is how an
            // unchanged layout kind keeps its stored settings.
            if (meaLayout.MultiWellInfo.MultiLinearLayoutInfo != null)
            {
                // Same kind as before: existing per-headstage settings are kept and only adjusted.
                // If the previous layout was not multilinear, every entry is recreated with
                // default settings.
                if (this.CrossChannelInstrumentSettings.IsMultiLinearLayout)
                {
                    this.SetMultilinearDictionary(meaLayout.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear);
                }
                else
                {
                    // The keys of the multilinear dictionary are the headstage names used as
                    // settings keys.
                    var multilinearArrayTitles = meaLayout.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear.Keys.ToList();
                    this.SetMeaIDDictionary(multilinearArrayTitles);
                }
            }
            else if (meaLayout.GetNumberOfArrays() > 1)
            {
                // Multi-well layouts: when the previous layout was multi-well too, the settings
                // survive only if their names and channels still fit.
                if (this.CrossChannelInstrumentSettings.IsMultiWellLayout)
                {
                    var multiwellArrayNames = this.CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray.Keys.ToList();
                    var layoutArrayTitles = meaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Select(e => e.ArrayName).ToList();
                    // Despite its name, this flag is true when the sorted stored keys and the
                    // sorted layout array names differ. For example, stored {A1,A2} against layout
                    // {A1,B1} gives true, and the settings are rebuilt.
                    var titlesAreUnchanged = !multiwellArrayNames.OrderBy(e => e).SequenceEqual(layoutArrayTitles.OrderBy(e => e));
                    if (titlesAreUnchanged)
                    {
                        this.SetMeaIDDictionary(layoutArrayTitles);
                    }
                    else
                    {
                        // The names match, so each array's settings are checked for channels that
                        // are absent from that array's hardware IDs. The first such array stops
                        // the loop.
                        for (int index = 0; index < meaLayout.GetNumberOfArrays(); index++)
                        {
                            var arrayName = meaLayout.GetArrayNameFromArrayIndex(index);
                            var hardwareIDs = meaLayout.GetHardwareIDsForArray(index);
                            CrossChannelOperationSettings crossChannelOperationSettings = this.CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray[arrayName];
                            // Because of the |=, one array with settings that no longer fit is
                            // enough to reset every array.
                            titlesAreUnchanged |= this.AreirrelevantDictionarettingsForMultiWellLayout(meaLayout, crossChannelOperationSettings, hardwareIDs);
                            if (titlesAreUnchanged)
                            {
                                break;
                            }
                        }

                        // If no array's settings are out of place, the stored per-array settings
                        // remain untouched.
                        if (titlesAreUnchanged)
                        {
                            this.SetMeaIDDictionary(layoutArrayTitles);
                        }
                    }
                }
                else
                {
                    // Switching from a non-multi-well layout gives every array fresh default
                    // settings.
                    var singleWellTitles = meaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Select(e => e.ArrayName).ToList();
                    this.SetMeaIDDictionary(singleWellTitles);
                }
            }
            else if (this.CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray.Count == 1)
            {
                var hardwareIDs = meaLayout.GetAvailableElectrodeHardwareIDs();
                CrossChannelOperationSettings crossChannelOperationSettings = this.CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray.Values.First();
                // The names are not compared in the single-array case, only whether the stored
                // settings refer to channels of this electrode set.
                if (this.AreirrelevantDictionarettingsForMultiWellLayout(meaLayout, crossChannelOperationSettings, hardwareIDs))
                {
                    // The settings do not fit, so they are replaced by default simple-reference
                    // settings keyed by MeaID.
                    this.CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray = new Dictionary<string, CrossChannelOperationSettings>
                                                                                                    {
                                                                                                        { meaLayout.MeaID, new SimpleReferenceSettings() }
                                                                                                    };
                }
                else
                {
                    // The settings fit, so the existing object is moved under the current MeaID,
                    // which may differ from its old key.
                    this.CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray = new Dictionary<string, CrossChannelOperationSettings>
                                                                                                    {
                                                                                                        { meaLayout.MeaID, this.CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray.Values.First() }
                                                                                                    };
                }
            }
            else
            {
                // Zero or several stored entries cannot be mapped to a single array, so defaults
                // are used.
                this.CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray = new Dictionary<string, CrossChannelOperationSettings>
                                                                                                {
                                                                                                    { meaLayout.MeaID, new SimpleReferenceSettings() }
                                                                                                };
            }

            // Recorded now so that the next layout change can compare against this layout's kind.
            this.CrossChannelInstrumentSettings.IsMultiLinearLayout = meaLayout.MultiWellInfo.MultiLinearLayoutInfo != null;
            this.CrossChannelInstrumentSettings.IsMultiWellLayout = meaLayout.GetNumberOfArrays() > 1;

            // Offsets are refreshed first, and then the runtime operations are built from the
            // settings finalized above. SetMultilinearDictionary, called earlier, compared against
            // the offsets of the previous layout.
            this.SetHeadstagesOffsetDictionary(meaLayout);
            this.SetCrossChannelDictionary(meaLayout);
        }

        /// <summary>
        /// Sets the headstages offset dictionary from a given MeaLayout.
        /// </summary>
        /// <param name="meaLayout">the MeaLayout.</param>
        private void SetHeadstagesOffsetDictionary(MeaLayout meaLayout)
        {
            // Rebuilt from scratch each time, so headstages that vanished from the layout lose
            // their offset.
            this.CrossChannelInstrumentSettings.HeadstageOffsetDictionary.Clear();
            if (meaLayout.MultiWellInfo.MultiLinearLayoutInfo != null)
            {
                foreach (var pair in meaLayout.MultiWellInfo.MultiLinearLayoutInfo.MultiLinear)
                {
                    // Only valid headstage serial numbers are recorded, which matches the keys
                    // used by the other dictionaries.
                    if (!Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(pair.Key))
                    {
                        continue;
                    }

                    // The offset of a headstage is the Offset of its first channel.
                    if (pair.Value.Any())
                    {
                        this.CrossChannelInstrumentSettings.HeadstageOffsetDictionary.Add(pair.Key, pair.Value.First().Offset);
                    }
                    else
                    {
                        // -1 marks a headstage with no channels. SetMultilinearDictionary uses the
                        // same -1 convention when it compares offsets.
                        this.CrossChannelInstrumentSettings.HeadstageOffsetDictionary.Add(pair.Key, -1);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the cross-channel operation of each electrode array from a given MeaLayout.
        /// </summary>
        /// <param name="meaLayout">The MeaLayout.</param>
        private void SetCrossChannelDictionary(MeaLayout meaLayout)
        {
            // The runtime operations are rebuilt completely from the persisted per-array settings.
            this.crossChannelOperationsPerArray.Clear();

            // Channel sets are looked up per array index; element i belongs to array i.
            var allChannels = CrossChannelInstrumentBase.GetAllChannelsFromLayout(meaLayout);

            for (int i = 0; i < meaLayout.GetNumberOfArrays(); i++)
            {
                // The key comes from GetSerialNumber, which reads the in-port stream settings
                // rather than the meaLayout parameter.
                var serialNumber = this.GetSerialNumber(i);

                // Arrays whose key fails the headstage serial check get no operation and so
                // produce no output data.
                if (!Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(serialNumber))
                {
                    continue;
                }

                // The factory turns the stored settings into an operation object. The settings
                // dictionary must hold an entry for every key that passes the check.
                this.crossChannelOperationsPerArray.Add(serialNumber, CrossChannelOperationTypeFactory.GetCrossChannelOperationType(this.CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray[serialNumber]));

                // Simple reference settings without a chosen reference channel receive a default
                // reference below.
                if (this.crossChannelOperationsPerArray[serialNumber].Type == CrossChannelOperationTypeEnum.SimpleReference &&
                    ((SimpleReferenceSettings)this.crossChannelOperationsPerArray[serialNumber].Settings).ReferenceChannel == null)
                {
                    MeaElectrode electrode = null;

                    // Searches the array's electrodes for the one with ID 0. If several match, the
                    // last one found wins.
                    foreach (var hardwareID in meaLayout.GetHardwareIDsForArray(i))
                    {
                        MeaElectrode thisElectrode = meaLayout.GetElectrodeFromHardwareID(hardwareID);
                        if (thisElectrode.ID == 0)
                        {
                            electrode = thisElectrode;
                        }
                    }

                    // If no electrode has ID 0, the operation keeps its settings with a null
                    // reference channel.
                    if (electrode != null)
                    {
                        // The default reference is built from the electrode's hardware ID and name
                        // plus the array's channel set.
                        this.crossChannelOperationsPerArray[serialNumber].Settings = new SimpleReferenceSettings(electrode.HardwareID, electrode.Name, allChannels[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the entries in the CrossChannelOperationSettingsPerArray dictionary according to the entries in a given multilinearDictionary.
        /// </summary>
        /// <param name="multilinearDictionary">A string-list-of-MultiLinearChannel dictionary with a CrossChannelOperationType entry for each string.</param>
        private void SetMultilinearDictionary(Dictionary<string, List<MultiLinearLayoutInfo.MultiLinearChannel>> multilinearDictionary)
        {
            // Settings are adjusted only for valid headstages. Entries for headstages missing from
            // the new layout are not removed here.
            foreach (var pair in multilinearDictionary)
            {
                if (!Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(pair.Key))
                {
                    continue;
                }

                // A known headstage keeps its settings unless its offset changed relative to the
                // offsets stored from the previous layout.
                if (this.CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray.ContainsKey(pair.Key))
                {
                    // The current offset is derived the same way as in
                    // SetHeadstagesOffsetDictionary: the first channel's Offset, or -1 when there
                    // are no channels. For example, stored 64 against current 0 resets the
                    // settings.
                    if (this.CrossChannelInstrumentSettings.HeadstageOffsetDictionary[pair.Key] != (pair.Value.Any() ? pair.Value.First().Offset : -1))
                    {
                        this.CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray[pair.Key] = new SimpleReferenceSettings();
                    }
                }
                else
                {
                    // A newly appearing headstage starts with default simple-reference settings.
                    this.CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray.Add(pair.Key, new SimpleReferenceSettings());
                }
            }
        }

        /// <summary>
        /// Sets the entries in the CrossChannelOperationSettingsPerArray dictionary according to the entries in a given serialNumberList.
        /// </summary>
        /// <param name="serialNumberList">A list of strings with a CrossChannelOperationType entry for each string.</param>
        private void SetMeaIDDictionary(List<string> serialNumberList)
        {
            // Replaces the whole dictionary, so all earlier per-array settings are dropped.
            this.CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray = new Dictionary<string, CrossChannelOperationSettings>();
            foreach (var serialNumber in serialNumberList)
            {
                // Names that fail the headstage serial check get no entry.
                if (!Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(serialNumber))
                {
                    continue;
                }

                this.CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray.Add(serialNumber, new SimpleReferenceSettings());
            }
        }

        /// <summary>
        /// Tells whether the given cross-channel operation settings do not fit an electrode array of the layout:
        /// they name a channel that is not among the array's hardware IDs.
        /// </summary>
        /// <param name="meaLayout">The MeaLayout.</param>
        /// <param name="crossChannelOperationSettings">The settings of the array's cross-channel operation.</param>
        /// <param name="hardwareIDs">The hardware IDs of the array.</param>
        private bool AreirrelevantDictionarettingsForMultiWellLayout(MeaLayout meaLayout, CrossChannelOperationSettings crossChannelOperationSettings, List<int> hardwareIDs)
        {
            IEnumerable<ChannelIdentifier> channels;
            // Only reference and pairwise settings expose channels that can be checked against the
            // array.
            switch (crossChannelOperationSettings)
            {
                case ReferenceOperationSettings referenceOperationSettings:
                    channels = referenceOperationSettings.ChannelDomain;
                    break;
                case PairwiseChannelSettings pairwiseChannelSettings:
                    // Both channels of each pair are checked.
                    channels = pairwiseChannelSettings.PairwiseChannelOperations.SelectMany(operation => new[] { operation.Channel1, operation.Channel2 });
                    break;
                default:
                    // Every other settings type counts as not fitting, so the callers reset it to
                    // defaults.
                    return true;
            }

            // Null channels are ignored. A single channel whose ID is not among the array's
            // hardware IDs makes the settings unfit; empty channel lists count as fitting.
            return channels.Any(channel => channel != null && !hardwareIDs.Contains(channel.ID));
        }

        /// <inheritdoc />
        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            // Without a connected input stream, start only reports success.
            if (this.GetInPortStreamSettings() != null)
            {
                ((OfflineCrossChannelInstrumentViewModel)this.crossChannelInstrumentViewModel).IsDataAcquisitionRunning = true;
                this.SyncVm();
                // Offline processing always resumes from timestamp 0, and that call returns
                // success without further work.
                this.DoResumeDataProcessing(0);
            }

            // Start reports success whether or not an input stream exists.
            return ResultTuple.CreateOkTuple();
        }

        /// <inheritdoc />
        protected override ResultTuple DoStopDataProcessing()
        {
            // Only the running flag is cleared; no stop packet is sent from here.
            if (this.GetInPortStreamSettings() != null)
            {
                ((OfflineCrossChannelInstrumentViewModel)this.crossChannelInstrumentViewModel).IsDataAcquisitionRunning = false;
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <inheritdoc />
        protected override ResultTuple DoSuspendDataProcessing()
        {
            // Suspend and resume need no work offline and simply report success.
            return ResultTuple.CreateOkTuple();
        }

        /// <inheritdoc />
        protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
        {
            return ResultTuple.CreateOkTuple();
        }

        /// <inheritdoc />
        protected override void DoContinuousWork(DataEventArgs dataArgs)
        {
            // Packets are ignored while no input stream is connected or after acquisition was
            // canceled.
            if (this.GetInPortStreamSettings() != null)
            {
                if (this.IsDataAcquisitionCanceled)
                {
                    return;
                }

                switch (dataArgs)
                {
                    // The end of the input stream is forwarded as a stop packet for the output
                    // stream, and the input is then marked finished for progress tracking.
                    case StopPacketEventsArgs stopPacketEvents:
                        var inPortStreamID = this.GetInPortStreamSettings().StreamID;
                        this.Ports.GetDataOutPort(EnStreamType.Electrode).SendEvtStopPacket(new StopPacketEventsArgs(this.crossChannelStreamSettings.StreamID));
                        this.progressHandler.SetStreamFinished(inPortStreamID);
                        break;
                    default:
                        // Every non-stop event is treated as a data packet.
                        DataPacketEventArgs dataPacketEventArgs = (DataPacketEventArgs)dataArgs;

                        var dataChunks = new Dictionary<int, DataChunk<int>>();
                        // Holding the lock keeps the selected-array switch from changing the
                        // operations while they run.
                        lock (this.arrayChangeLock)
                        {
                            foreach (var crossChannelOperationType in this.crossChannelOperationsPerArray.Values)
                            {
                                foreach (var dataChunk in crossChannelOperationType.Process(dataPacketEventArgs.DataPacket, this.crossChannelStreamSettings.StreamID))
                                {
                                    // Chunks from all arrays are merged by channel key. If two
                                    // arrays produce the same key, the later array's chunk wins.
                                    dataChunks[dataChunk.Key] = dataChunk.Value;
                                }
                            }
                        }

                        // The output packet covers the same time span as the input, so downstream
                        // timing stays aligned.
                        var convertedDataPacket = new RawDataPacket<int>(dataPacketEventArgs.DataPacket.From, dataPacketEventArgs.DataPacket.To, dataChunks);

                        var convertedDataPacketEventsArgs = new DataPacketEventArgs(this.crossChannelStreamSettings.StreamID, convertedDataPacket);

                        // First-data and new-data events are sent only when at least one operation
                        // produced chunks.
                        if (convertedDataPacketEventsArgs.DataPacket.Data.Count > 0)
                        {
                            this.Ports.GetDataOutPort(EnStreamType.Electrode).SendEvtFirstData(new ProgressEventArgs(convertedDataPacketEventsArgs.DataPacket.To, convertedDataPacketEventsArgs.StreamID));
                            this.Ports.GetDataOutPort(EnStreamType.Electrode).SendEvtNewData(convertedDataPacketEventsArgs);
                        }

                        // Progress is sent even for an empty result, so downstream progress still
                        // advances to the packet's end time.
                        this.Ports.GetDataOutPort(EnStreamType.Electrode).SendEvtProgress(new ProgressEventArgs(convertedDataPacketEventsArgs.DataPacket.To, convertedDataPacketEventsArgs.StreamID));
                        break;
                }
            }
        }

        /// <summary>
        /// Sends new data to the data display.
        /// </summary>
        /// <param name="inputDataPacket">The new input data.</param>
        /// <param name="outputDataPacket">The new output data.</param>
        private void AddDataPacketToDataDisplay(RawDataPacket<int> inputDataPacket, RawDataPacket<int> outputDataPacket)
        {
            // Display updates are skipped entirely while the instrument window is closed.
            if (this.Settings.IsInstrumentWindowOpen)
            {
                var view = this.UI as OfflineCrossChannelInstrumentUI;
                // The view models are updated on the UI thread because this method is called from
                // data handling.
                UIAction.BeginInvoke(() =>
                    {
                        OfflineDataDisplayViewModel inputViewModel = ((OfflineCrossChannelInstrumentViewModel)view.DataContext).InputOfflineDataDisplayVM;
                        // From and To are divided by 1E6 to give seconds; for example, From =
                        // 2,500,000 becomes 2.5 s on the x-axis.
                        var startTimeInSec = inputDataPacket.From / 1E6;
                        var endTimeInSec = inputDataPacket.To / 1E6;
                        inputViewModel.SetXAxisRange(startTimeInSec, endTimeInSec);
                        inputViewModel.AddElectrodeData(inputDataPacket);

                        // The output display is updated only when the operations produced data.
                        if (outputDataPacket.Data.Count > 0)
                        {
                            ((OfflineCrossChannelInstrumentViewModel)view.DataContext).OutputOfflineDataDisplayVM.SetXAxisRange(outputDataPacket.From / 1E6, outputDataPacket.To / 1E6);
                            ((OfflineCrossChannelInstrumentViewModel)view.DataContext).OutputOfflineDataDisplayVM.AddElectrodeData(outputDataPacket);
                        }
                    });
            }
        }

        /// <inheritdoc />
        protected override void HandleExplorerDataPacket(DataEventArgs dataEventArgs)
        {
            // Explorer events that are not data packets are ignored.
            if (dataEventArgs is DataPacketEventArgs dataPacketEventArgs)
            {
                var dataChunks = new Dictionary<int, DataChunk<int>>();
                // The same lock-protected processing as continuous work, here applied to explorer
                // playback.
                lock (this.arrayChangeLock)
                {
                    foreach (var crossChannelOperationType in this.crossChannelOperationsPerArray.Values)
                    {
                        foreach (var dataChunk in crossChannelOperationType.Process(dataPacketEventArgs.DataPacket, this.crossChannelStreamSettings.StreamID))
                        {
                            dataChunks[dataChunk.Key] = dataChunk.Value;
                        }
                    }
                }

                var convertedDataPacket = new RawDataPacket<int>(dataPacketEventArgs.DataPacket.From, dataPacketEventArgs.DataPacket.To, dataChunks);
                var convertedDataPacketEventsArgs = new DataPacketEventArgs(this.crossChannelStreamSettings.StreamID, convertedDataPacket);

                // The unprocessed input and the processed output are shown side by side.
                this.AddDataPacketToDataDisplay(dataPacketEventArgs.DataPacket, convertedDataPacketEventsArgs.DataPacket);

                // Unlike continuous work, nothing is forwarded for an empty result, and no
                // progress event is sent.
                if (convertedDataPacketEventsArgs.DataPacket.Data.Count > 0)
                {
                    this.Ports.GetDataOutPort(EnStreamType.Electrode).SendEvtExplorerDatapacket(convertedDataPacketEventsArgs);
                }
            }
        }

        /// <inheritdoc />
        protected override void HandleExplorerStarted(long startTime)
        {
            // The view model is synced before downstream instruments learn that explorer playback
            // started.
            this.SyncVm();
            this.Ports.GetDataOutPort(EnStreamType.Electrode).SendEvtExplorerStarted(startTime);
        }

        /// <inheritdoc />
        protected override void HandleExplorerFinished()
        {
            this.Ports.GetDataOutPort(EnStreamType.Electrode).SendEvtExplorerFinished();
        }

        /// <inheritdoc />
        protected override void HandleEvtExplorerXAxisPosition(ExplorerXAxisPositionEventArgs evtExplorerXAxisPosition)
        {
            this.Ports.GetDataOutPort(EnStreamType.Electrode).SendEvtExplorerXAxisPosition(evtExplorerXAxisPosition);
        }

        /// <inheritdoc />
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            // Each in-port settings change is mirrored to the out-port and view model according to
            // its action.
            switch (changedAction)
            {
                // A new layout rebuilds all cross-channel dictionaries before anything is copied
                // to the out-port.
                case EnStreamSettingsChangedAction.MeaLayout:
                    MeaLayout meaLayout = args.StreamSettings.MeaLayout;
                    this.SetCrossChannelOperationDictionary(meaLayout);
                    this.crossChannelInstrumentViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;

                    var sampledDataSettings = args.StreamSettings as SampledDataStreamSettings;
                    // The sample frequency is updated only when the settings are sampled-data
                    // settings that have a unit handler.
                    if (args.StreamSettings.MeaLayout != null && sampledDataSettings?.PhysicalUnitInfoHandler != null)
                    {
                        this.crossChannelInstrumentViewModel.SignalSampleFrequency = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate();
                    }

                    // The channel state map is taken over before the settings are copied to the
                    // out-port.
                    this.SetInPortChannelStateMap(args);

                    this.CopySettingsToOutPort(args);
                    // SetLayout gets true except when the change comes from deserialization.
                    this.SetLayout(!isFromDeserialize);

                    // Registers the stream so that later progress and stop events can be matched
                    // to it.
                    this.progressHandler.AddStream(args.StreamSettings);
                    break;

                case EnStreamSettingsChangedAction.NewStreamSettings:
                    this.SetCrossChannelOperationDictionary(args.StreamSettings.MeaLayout);
                    this.crossChannelInstrumentViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;

                    this.SetInPortChannelStateMap(args);
                    this.SetInPortMeaLayout(args);
                    this.SetInPortSampledStreamSettings(args);

                    this.CopySettingsToOutPort(args);

                    // Defaults to 20000 when no unit handler exists. The settings are cast
                    // directly, so this path requires sampled-data settings.
                    this.crossChannelInstrumentViewModel.SignalSampleFrequency = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler == null ? 20000 : ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate();

                    this.SetLayout(false);
                    this.progressHandler.UpdateDoesNotSendProgress(args.StreamSettings.StreamID, args.StreamSettings.DoesNotSendProgress);
                    break;
                case EnStreamSettingsChangedAction.SwitchOff:
                    // Switching off clears the out-port's layout and channel map before the
                    // instrument and its layout are reset.
                    DataOutPort outPort = this.Ports.GetDataOutPort(EnStreamType.Electrode);
                    outPort.OutPortStreamSettings.ChannelStateMap = null;
                    outPort.OutPortStreamSettings.MeaLayout = null;

                    // The stream is removed from progress tracking last, after the reset.
                    this.Reset();
                    this.ResetLayout();
                    this.progressHandler.RemoveStream(args.StreamSettings.StreamID);
                    break;
                case EnStreamSettingsChangedAction.ChannelStateMap:
                    // The in-port settings are found by stream GUID, and the first match is used.
                    // Null maps stay null because of the null-conditional Copy.
                    this.Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid))[0].ChannelStateMap = args.StreamSettings.ChannelStateMap?.Copy();
                    this.Ports.GetDataOutPort(EnStreamType.Electrode).OutPortStreamSettings.ChannelStateMap = args.StreamSettings.ChannelStateMap?.Copy();

                    this.MakeInfoFromChannelStateMap();
                    this.SetLayout(false);
                    break;
                case EnStreamSettingsChangedAction.SettingStreamSettings:
                    this.SetInPortSampledStreamSettings(args);
                    this.CopySettingsToOutPort(args);

                    // Sample rate and ADC step factor are pushed to both displays. The conversion
                    // factor is divided by 1000000 to give the step factor.
                    this.crossChannelInstrumentViewModel.SignalSampleFrequency = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate();
                    ((OfflineCrossChannelInstrumentViewModel)this.crossChannelInstrumentViewModel).InputOfflineDataDisplayVM.ElectrodeSampleRate = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate();
                    ((OfflineCrossChannelInstrumentViewModel)this.crossChannelInstrumentViewModel).InputOfflineDataDisplayVM.ElectrodeAdcStepFactor = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;
                    ((OfflineCrossChannelInstrumentViewModel)this.crossChannelInstrumentViewModel).OutputOfflineDataDisplayVM.ElectrodeSampleRate = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate();
                    ((OfflineCrossChannelInstrumentViewModel)this.crossChannelInstrumentViewModel).OutputOfflineDataDisplayVM.ElectrodeAdcStepFactor = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;
                    // Channel info is rebuilt after the new stream settings are applied.
                    this.MakeInfoFromChannelStateMap();
                    break;
                case EnStreamSettingsChangedAction.ConnectStream:
                    break;
                case EnStreamSettingsChangedAction.SelectedArrayIndex:
                    ((SampledDataStreamSettings)this.Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid))[0]).SelectedArrayIndex = ((SampledDataStreamSettings)args.StreamSettings).SelectedArrayIndex;
                    ((SampledDataStreamSettings)this.Ports.GetDataOutPort(EnStreamType.Electrode).OutPortStreamSettings).SelectedArrayIndex = ((SampledDataStreamSettings)args.StreamSettings).SelectedArrayIndex;

                    // Switching arrays happens under the same lock as packet processing, so a
                    // packet never sees a half-switched selection.
                    lock (this.arrayChangeLock)
                    {
                        this.SetSelectedElectrodeArray(((SampledDataStreamSettings)args.StreamSettings).SelectedArrayIndex, ((OfflineCrossChannelInstrumentViewModel)this.crossChannelInstrumentViewModel).IsDataAcquisitionRunning);
                    }

                    break;
                case EnStreamSettingsChangedAction.UpdateStreamSettings:
                    this.SetCrossChannelOperationDictionary(args.StreamSettings.MeaLayout);
                    this.crossChannelInstrumentViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;

                    var inPortStreamSettings = this.Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
                    // A null channel map clears the in-port map. Otherwise the map is copied and
                    // its selection is regenerated from the incoming map.
                    if (args.StreamSettings.ChannelStateMap == null)
                    {
                        inPortStreamSettings[0].ChannelStateMap = null;
                    }
                    else
                    {
                        inPortStreamSettings[0].ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
                        inPortStreamSettings[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
                    }

                    this.MakeInfoFromChannelStateMap();

                    this.SetInPortMeaLayout(args);
                    this.SetInPortSampledStreamSettings(args);
                    this.CopySettingsToOutPort(args);
                    // Channel info, in-port layout and sampled settings are updated before the
                    // out-port copy and SetLayout(true).
                    this.SetLayout(true);
                    break;
                case EnStreamSettingsChangedAction.InfoChanged:
                    break;
                case EnStreamSettingsChangedAction.SessionInfo:
                    break;
                case EnStreamSettingsChangedAction.McRackInstrumentTuple:
                    break;
                default:
                    break;
            }

            // The out-port is always told about the change, including for actions that do nothing
            // here.
            notifyOutPort = true;
        }
        #endregion
    }
}
