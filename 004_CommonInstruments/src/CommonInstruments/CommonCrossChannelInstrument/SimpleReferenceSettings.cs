namespace CommonInstruments.CommonCrossChannelInstrument
{
    using System.Collections.Generic;
    using System.Diagnostics;

    using YAXLib;

    /// <summary>
    /// Holds the settings for a simple reference operation.
    /// </summary>
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    public class SimpleReferenceSettings : ReferenceOperationSettings
    {
        /// <summary>
        /// The index of the reference channel.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Warning, DefaultValue = -1)]
        [YAXSerializableField]
        private int indexReferenceChannel;

        /// <summary>
        /// Gets or sets the reference channel.
        /// </summary>
        public ChannelIdentifier ReferenceChannel
        {
            get
            {
                // Only the index is serialized, and the channel is rebuilt from ChannelDomain. The
                // index must therefore stay valid for that domain. -1 means no reference channel.
                return this.indexReferenceChannel > -1 ? this.ChannelDomain[this.indexReferenceChannel] : null;
            }

            set
            {
                if (null == value)
                {
                    this.indexReferenceChannel = -1;
                    return;
                }

                for (int i = 0; i < this.ChannelDomain.Count; i++)
                {
                    ChannelIdentifier current = this.ChannelDomain[i];
                    // A match needs both the ID and the label, so an equal ID with a different
                    // label is rejected. If there are duplicates, the first match wins.
                    if (current.ID != value.ID || current.Label != value.Label)
                    {
                        continue;
                    }

                    this.indexReferenceChannel = i;
                    return;
                }

                // When no match is found, the index keeps its previous value and only a warning is
                // traced.
                Trace.TraceWarning("Selected reference channel is not in the range of possible channels!");
            }
        }

        /// <summary>
        /// Gets the data preparation type.
        /// </summary>
        /// <remarks>To serialize assign static data preparation type of the instrument.</remarks>
        public override CrossChannelOperationTypeEnum Type
        {
            get
            {
                return CrossChannelOperationTypeEnum.SimpleReference;
            }
        }

        /// <summary>
        /// Instantiates a deep copy of the settings.
        /// </summary>
        /// <returns>Returns a deep copy of the settings.</returns>
        public override CrossChannelOperationSettings GetDeepCopy()
        {
            if (this.ReferenceChannel == null)
            {
                return new SimpleReferenceSettings(this.ChannelDomain);
            }

            // The copy passes the ID and label instead of the index, so the new instance looks the
            // channel up in its own domain.
            return new SimpleReferenceSettings(this.ReferenceChannel.ID, this.ReferenceChannel.Label, this.ChannelDomain);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleReferenceSettings"/> class.
        /// </summary>
        public SimpleReferenceSettings()
        {
            // -1 marks the absence of a reference channel, and the getter then returns null.
            this.indexReferenceChannel = -1;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleReferenceSettings"/> class for a simple reference operation on the specified electrode channels.
        /// </summary>
        /// <param name="channels">Specifies the possible channels the simple reference operation may be applied onto.</param>
        public SimpleReferenceSettings(IEnumerable<ChannelIdentifier> channels)
            : base(channels)
        {
            this.indexReferenceChannel = -1;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleReferenceSettings"/> class for a simple reference operation on the specified electrode channels.
        /// </summary>
        /// <param name="id">Specifies the simple reference operation's reference channel.</param>
        /// <param name="label">Specifies the simple reference operation's reference channel label.</param>
        /// <param name="channels">Specifies the possible channels the simple reference operation may be applied onto.</param>
        public SimpleReferenceSettings(int id, string label, IEnumerable<ChannelIdentifier> channels)
            : base(channels)
        {
            // Assigned through the property so the index is searched in the base's ChannelDomain,
            // which must already be set by the base constructor.
            this.ReferenceChannel = new ChannelIdentifier(id, label);
        }
    }
}
