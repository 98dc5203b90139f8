/*
 * View model for a complex-reference cross-channel operation, whose settings hold the reference
 * channels and the channel domain. SetChannelInfo rebuilds the settings for a new layout, keeping
 * only earlier references that still exist there. It then publishes the input layout unchanged as
 * the output layout through OutputChannelLayoutChanged. ResetChannelInfo clears the settings, the
 * electrodes and the output layout, and publishes null.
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
    /// Defines the ViewModel logic for a complex reference operation in a cross channel operations instrument:
    /// the average of the chosen reference channels is subtracted from all channels.
    /// </summary>
    public class ComplexReferenceViewModel : ChannelSelectControlViewModelBase, ICrossChannelOperationViewModel
    {
        private IChannelLayoutDescription currentOutputChannelLayoutDescription;

        private ComplexReferenceSettings settings;

        private Brush operationIcon;

        /// <inheritdoc />
        public event EventHandler<OutputChannelLayoutChangeEventArgs> OutputChannelLayoutChanged;

        /// <inheritdoc />
        public event EventHandler EvtSyncVm;

        /// <inheritdoc />
        public string OperationName
        {
            get { return "Complex Reference"; }
        }

        /// <inheritdoc />
        public Brush OperationIcon
        {
            // The brush is looked up on first access and cached in the field for later calls.
            get { return this.operationIcon ?? (this.operationIcon = InternalResourceManager.GetResource<DrawingBrush>("CrossChannelComplexReferenceBrush")); }
        }

        /// <inheritdoc />
        public CrossChannelOperationSettings Settings
        {
            get { return this.settings; }
            set
            {
                // Settings of any other operation type are ignored, and the current settings stay
                // in place.
                if (value.Type == CrossChannelOperationTypeEnum.ComplexReference)
                {
                    this.settings = (ComplexReferenceSettings)value;
                }
            }
        }

        public ComplexReferenceViewModel()
        {
            this.settings = new ComplexReferenceSettings();
        }

        /// <inheritdoc />
        public void SetChannelInfo(string arrayName, IChannelLayoutDescription channelLayoutDescription, ChannelStateMap channelStateMap)
        {
            // Captured before the settings are replaced, so that the old reference selection can
            // be filtered against the new layout.
            List<ChannelIdentifier> oldReferences = this.settings.ReferenceChannels;
            this.SetLayout(channelLayoutDescription, channelStateMap.GetSelectedChannelIDs());

            // The channel domain lists every channel of the layout with its display name; the
            // selection is passed to SetLayout separately.
            IEnumerable<ChannelIdentifier> channelsIDs = channelLayoutDescription.Channels.Select(id => new ChannelIdentifier(id, channelLayoutDescription.GetDisplayNameOfChannel(id)));
            // References that are absent from the new layout are dropped. The constructor copies
            // each kept reference into a new ChannelIdentifier.
            this.settings = new ComplexReferenceSettings(oldReferences.Where(reference => channelLayoutDescription.ContainsChannel(reference.ID)), channelsIDs);

            this.currentOutputChannelLayoutDescription = channelLayoutDescription;
            // Raised after the field is set, so handlers that call
            // GetOutputChannelLayoutDescription see the new layout.
            this.OutputChannelLayoutChanged?.Invoke(this, new OutputChannelLayoutChangeEventArgs(channelLayoutDescription));
        }

        /// <inheritdoc />
        public IChannelLayoutDescription GetOutputChannelLayoutDescription()
        {
            return this.currentOutputChannelLayoutDescription;
        }

        /// <inheritdoc />
        public void ResetChannelInfo()
        {
            this.settings = new ComplexReferenceSettings();
            this.Electrodes.Clear();
            this.currentOutputChannelLayoutDescription = null;
            // Null tells listeners that there is no output layout any more.
            this.OutputChannelLayoutChanged?.Invoke(this, new OutputChannelLayoutChangeEventArgs(null));
        }
    }
}
