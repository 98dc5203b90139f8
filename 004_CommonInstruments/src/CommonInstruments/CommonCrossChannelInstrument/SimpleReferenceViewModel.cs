/*
 * Presents a simple reference operation to the view and keeps its selected reference channel in
 * step with a SimpleReferenceSettings object. SetChannelInfo receives a channel layout, rebuilds
 * the settings' channel domain from it and tries to carry the previous reference over, first by ID
 * and label, then by label alone, otherwise falling back to the first electrode. The selected
 * index and the settings' ReferenceChannel are updated together through the SelectedChannelIndex
 * setter, which raises EvtSyncVm. Each layout change or reset raises OutputChannelLayoutChanged,
 * and GetOutputChannelLayoutDescription returns the layout stored at that time.
 */
namespace CommonInstruments.CommonCrossChannelInstrument
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;

    using WelraTra.Plots.Series;

    using NorneMex.Core.Streams;

    using CyriVan.ChannelSelectControl;

    /// <summary>
    /// Defines the ViewModel logic for a simple reference operation in a cross channel operations instrument.
    /// </summary>
    public class SimpleReferenceViewModel : ChannelSelectControlViewModelBase, ICrossChannelOperationViewModel
    {
        /// <summary>
        /// Holds the current output channel layout description.
        /// </summary>
        private IChannelLayoutDescription currentOutputChannelLayoutDescription;

        /// <summary>
        /// Holds the array name.
        /// </summary>
        private string arrayName;

        /// <summary>
        /// Holds the settings of the simple reference operation.
        /// </summary>
        private SimpleReferenceSettings settings;

        /// <summary>
        /// Holds the selected reference channel index.
        /// </summary>
        private int selectedChannelIndex;

        /// <inheritdoc />
        public string ArrayName
        {
            get
            {
                return this.arrayName;
            }

            set
            {
                // Assigning the same name raises no change notification.
                if (this.arrayName == value)
                {
                    return;
                }

                this.arrayName = value;
                this.OnChanged("ArrayName");
            }
        }

        /// <summary>
        /// Gets or sets the selected channel index.
        /// </summary>
        public int SelectedChannelIndex
        {
            get
            {
                return this.selectedChannelIndex;
            }

            set
            {
                // Accepts -1 (no reference) up to Electrodes.Count - 1; with four electrodes, both
                // 4 and -2 are ignored without any notification.
                if (value < -1 || value >= this.Electrodes.Count)
                {
                    return;
                }

                if (value == this.selectedChannelIndex)
                {
                    return;
                }

                // The settings are changed before the index is stored, so EvtSyncVm handlers
                // already see the new ReferenceChannel.
                if (value == -1)
                {
                    this.settings.ReferenceChannel = null;
                }
                else
                {
                    for (int i = 0; i < this.Electrodes.Count; i++)
                    {
                        if (i != value)
                        {
                            continue;
                        }

                        // The reference is rebuilt from the electrode's ID and label, and the
                        // settings setter matches it against the channel domain by both values.
                        this.settings.ReferenceChannel = new ChannelIdentifier(this.Electrodes[value].ID, this.Electrodes[value].Label);
                        break;
                    }
                }

                this.selectedChannelIndex = value;
                this.OnChanged("SelectedChannelIndex");
                this.OnEvtSyncVm();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleReferenceViewModel"/> class.
        /// </summary>
        public SimpleReferenceViewModel()
            : base()
        {
            // Starts with settings that have no channel domain and no reference, matching the -1
            // index until SetChannelInfo supplies a layout.
            this.settings = new SimpleReferenceSettings();
            this.selectedChannelIndex = -1;
            this.currentOutputChannelLayoutDescription = null;
        }

        /// <summary>
        /// Triggers the <see cref="OutputChannelLayoutChanged"/> event.
        /// </summary>
        /// <param name="eventArgs">Specifies the triggered event's arguments.</param>
        protected virtual void OnOutputChannelLayoutChanged(OutputChannelLayoutChangeEventArgs eventArgs)
        {
            this.OutputChannelLayoutChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Triggers the event for synchronizing the view model.
        /// </summary>
        protected virtual void OnEvtSyncVm()
        {
            this.EvtSyncVm?.Invoke(this, null);
        }

        /// <inheritdoc />
        public event EventHandler<OutputChannelLayoutChangeEventArgs> OutputChannelLayoutChanged;

        /// <summary>
        /// Is fired when some <see cref="ViewModel"/> has changed.
        /// </summary>
        public event EventHandler EvtSyncVm;

        /// <inheritdoc />
        public string OperationName
        {
            get
            {
                return "Simple Reference";
            }
        }

        /// <summary>
        /// Holds the image used in the view.
        /// </summary>
        private Brush operationIcon;

        /// <inheritdoc />
        public Brush OperationIcon
        {
            get
            {
                // Loaded lazily from the shared resource dictionary and cached; if the lookup
                // yields no DrawingBrush, the field stays null and the lookup repeats on the next
                // read.
                return this.operationIcon ?? (this.operationIcon = InternalResourceManager.GetResource<DrawingBrush>("CrossChannelSimpleReferenceBrush"));
            }
        }

        /// <inheritdoc />
        public CrossChannelOperationSettings Settings
        {
            get
            {
                return this.settings;
            }

            set
            {
                // Settings of another operation type, or settings with no reference channel, are
                // ignored. Only the settings object is replaced here; the selected index is left
                // unchanged.
                if (value.Type != CrossChannelOperationTypeEnum.SimpleReference)
                {
                    return;
                }

                SimpleReferenceSettings srValue = value as SimpleReferenceSettings;
                if (srValue?.ReferenceChannel == null)
                {
                    return;
                }

                this.settings = srValue;
            }
        }

        /// <inheritdoc />
        public void SetChannelInfo(string arrName, IChannelLayoutDescription channelLayoutDescription, ChannelStateMap channelStateMap)
        {
            IChannelLayoutDescription oldChannelLayoutDescription = channelLayoutDescription;
            // The old reference must be read before the settings are replaced further down,
            // because it is needed to choose the new selection.
            ChannelIdentifier oldReferenceChannel = this.settings.ReferenceChannel;
            this.ArrayName = arrName;

            this.SetLayout(channelLayoutDescription, channelStateMap.GetSelectedChannelIDs());

            // The channel domain pairs each layout channel ID with its display name, and these
            // pairs are what the reference is matched against.
            IEnumerable<ChannelIdentifier> channelsIDs = channelLayoutDescription.Channels.Select(id => new ChannelIdentifier(id, channelLayoutDescription.GetDisplayNameOfChannel(id)));
            this.settings = new SimpleReferenceSettings(channelsIDs);

            // The domain check requires ID and label together, but the loop below locates the
            // electrode by ID alone.
            if (oldReferenceChannel != null && this.settings.ChannelDomain.Any(channel => channel.ID == oldReferenceChannel.ID && channel.Label == oldReferenceChannel.Label))
            {
                // equal id and label reference is still in group
                for (int i = 0; i < this.Electrodes.Count; i++)
                {
                    if (this.Electrodes[i].ID == oldReferenceChannel.ID)
                    {
                        this.SelectedChannelIndex = i;
                        // Assigned again after the index because the setter returns early when the
                        // index is unchanged. For example, with index 0 already selected and the
                        // reference found at 0, only this line puts the reference into the fresh
                        // settings.
                        this.settings.ReferenceChannel = new ChannelIdentifier(oldReferenceChannel.ID, oldReferenceChannel.Label);
                        break;
                    }
                }
            }
            else if (oldReferenceChannel != null && this.settings.ChannelDomain.Any(channel => channel.Label == oldReferenceChannel.Label))
            {
                // only equal label reference is still in group
                for (int i = 0; i < this.Electrodes.Count; i++)
                {
                    if (this.Electrodes[i].Label == oldReferenceChannel.Label)
                    {
                        this.SelectedChannelIndex = i;
                        // A label-only match takes the electrode's current ID, so a renumbered
                        // channel keeps its reference.
                        this.settings.ReferenceChannel = new ChannelIdentifier(this.Electrodes[i].ID, oldReferenceChannel.Label);
                        break;
                    }
                }
            }
            else if (this.electrodes.Count > 0)
            {
                // select first channel as reference
                this.SelectedChannelIndex = 0;
                // Also needed when index 0 was already selected, since the setter would then leave
                // the new settings without a reference.
                this.settings.ReferenceChannel = new ChannelIdentifier(this.Electrodes[0].ID, this.Electrodes[0].Label);
            }
            else
            {
                // no channels available
                this.SelectedChannelIndex = -1;
            }

            // The incoming layout is stored unchanged as the output layout, because the operation
            // does not alter the channel set.
            this.currentOutputChannelLayoutDescription = oldChannelLayoutDescription;
            this.OnOutputChannelLayoutChanged(new OutputChannelLayoutChangeEventArgs(oldChannelLayoutDescription));
        }

        /// <inheritdoc />
        public IChannelLayoutDescription GetOutputChannelLayoutDescription()
        {
            return this.currentOutputChannelLayoutDescription;
        }

        /// <inheritdoc />
        public void ResetChannelInfo()
        {
            this.ArrayName = string.Empty;
            this.settings = new SimpleReferenceSettings();
            this.Electrodes.Clear();
            // Setting the field directly bypasses the setter, so no SelectedChannelIndex
            // notification and no EvtSyncVm are raised on reset.
            this.selectedChannelIndex = -1;
            this.currentOutputChannelLayoutDescription = null;
            // A null layout in the event tells listeners that no output layout is available.
            this.OnOutputChannelLayoutChanged(new OutputChannelLayoutChangeEventArgs(null));
        }
    }
}
