using System.Collections.Generic;
using YAXLib;

namespace CommonInstruments.CommonCrossChannelInstrument
{
    /// <summary>
    /// Settings for a reference channel operation
    /// </summary>
    public abstract class ReferenceOperationSettings : CrossChannelOperationSettings
    {
        /// <summary>
        /// (Optional) The list of valid reference channels 
        /// (if applicable)
        /// </summary>
        [YAXSerializableField]
        [YAXErrorIfMissed(YAXExceptionTypes.Warning, DefaultValue = null)]
        protected List<ChannelIdentifier> channelDomain;

        /// <summary>
        /// All the eligible electrode properties with respect to 
        /// selected channel
        /// </summary>
        public IReadOnlyList<ChannelIdentifier> ChannelDomain
        {
            // Can be null when the serialized element is missing, because the field's declared
            // default is null.
            get { return this.channelDomain; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceOperationSettings"/> class.
        /// (default ctor for YAXLib)
        /// </summary>
        public ReferenceOperationSettings() 
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceOperationSettings"/> class.
        /// </summary>
        public ReferenceOperationSettings(IEnumerable<ChannelIdentifier> channels)
        {
            // A null argument leaves an empty list, not null.
            this.channelDomain = new List<ChannelIdentifier>();
            if (channels != null)
            {
                foreach (var chan in channels)
                {
                    // Each identifier is rebuilt from its ID and Label, so later changes to the
                    // caller's objects don't reach the domain. A null element throws here.
                    this.channelDomain.Add(new ChannelIdentifier(chan.ID, chan.Label));
                }
            }
        }
    }
}
