namespace BetaScreen.Analysis {
    using System.Xml;

    /// <summary>
    /// Contains settings for analysis of bursts on one channel.
    /// </summary>
    public class PropertyBurstAnalyzer {
        /// <summary>
        /// Gets the version of the analysis settings.
        /// </summary>
        private const int AnalysisVersion = 1;

        /// <summary>
        /// Gets the tag name when serializing or deserializing the settings.
        /// </summary>
        /// <remarks> Value is PropertyBurstAnalyzer. </remarks>
        private const string TagName = "PropertyBurstAnalyzer";

        /// <summary>
        /// Gets and sets Attribute <c>minNumberOfSpikesInBurst</c>.
        /// </summary>
        public int MinNumberOfSpikesInBurst { get; set; } = 5;

        /// <summary>
        /// Gets and sets Attribute <c>minBurstDuration</c>.
        /// </summary>
        public long MinBurstDuration { get; set; } = 5000000;

        /// <summary>
        /// Gets and sets Attribute <c>maxStartInterSpikeInterval</c>.
        /// </summary>
        public long MaxStartInterSpikeInterval { get; set; } = 1000000;

        /// <summary>
        /// Gets and sets Attribute <c>maxEndInterSpikeInterval</c>.
        /// </summary>
        public long MaxEndInterSpikeInterval { get; set; } = 2000000;

        /// <summary>
        /// Gets and sets Attribute <c>maxMergeInterval</c>.
        /// </summary>
        public long MaxMergeInterval { get; set; } = 5000000;

        /// <summary>
        /// Gets and sets Attribute <c>notificationInterval</c>.
        /// </summary>
        public int NotificationInterval { get; set; } = 500000;

        /// <summary>
        /// Constructor. Assigns default values to attributes.
        /// </summary>
        public PropertyBurstAnalyzer() {
            // Repeats the property initializers, so the defaults are defined twice and must be
            // changed in both places.
            this.MinNumberOfSpikesInBurst = 5;
            this.MinBurstDuration = 5000000;
            this.MaxStartInterSpikeInterval = 1000000;
            this.MaxEndInterSpikeInterval = 2000000;
            this.MaxMergeInterval = 5000000;
            this.NotificationInterval = 500000;
        }

        /// <summary>
        /// Deep-copies PropertyBurstAnalyzer to this instance.
        /// </summary>
        /// <param name="source"> Instance to copy from. </param>
        public void DeepCopy(PropertyBurstAnalyzer source) {
            // NotificationInterval is the one setting outside the user config; it is copied here
            // but not by CopyUserConfigFrom.
            this.CopyUserConfigFrom(source);
            this.NotificationInterval = source.NotificationInterval;
        }

        /// <summary>
        /// Copies attributes out of the settings except for the non-user
        /// settings.
        /// </summary>
        /// <param name="source"> Source to copy from. </param>
        public void CopyUserConfigFrom(PropertyBurstAnalyzer source) {
            this.MinNumberOfSpikesInBurst = source.MinNumberOfSpikesInBurst;
            this.MinBurstDuration = source.MinBurstDuration;
            this.MaxStartInterSpikeInterval = source.MaxStartInterSpikeInterval;
            this.MaxEndInterSpikeInterval = source.MaxEndInterSpikeInterval;
            this.MaxMergeInterval = source.MaxMergeInterval;
        }

        /// <summary>
        /// Function for writing XML.
        /// </summary>
        /// <param name="writer"> XML writer instance. </param>
        public void Write(XmlWriter writer) {
            // NotificationInterval is not written, so a Read leaves it at its current value.
            writer.WriteStartElement(TagName);
            writer.WriteAttributeString("analysisVersion",
                AnalysisVersion.ToString());

            writer.WriteElementString("minNumberOfSpikesInBurst",
                this.MinNumberOfSpikesInBurst.ToString());
            writer.WriteElementString("minBurstDuration",
                this.MinBurstDuration.ToString());

            writer.WriteElementString("maxStartInterSpikeInterval",
                this.MaxStartInterSpikeInterval.ToString());
            writer.WriteElementString("maxEndInterSpikeInterval",
                this.MaxEndInterSpikeInterval.ToString());
            writer.WriteElementString("maxMergeInterval",
                this.MaxMergeInterval.ToString());

            writer.WriteEndElement();
        }

        /// <summary>
        /// Function for reading XML.
        /// </summary>
        /// <param name="reader"> XML reader instance. </param>
        public void Read(XmlReader reader) {
            // The reader must stand just before the element. IsStartElement moves past whitespace
            // and comments, so Name refers to the next content node.
            reader.Read();
            reader.IsStartElement();

            if (!(TagName == reader.Name)) {
                throw new System.FieldAccessException("read failed");
            }

            // The version is only checked for presence and integer format: a missing attribute or
            // a non-number throws, otherwise the value is ignored.
            _ = int.Parse(reader.GetAttribute("analysisVersion"));

            // After a value is taken, readNext false skips one Read; otherwise a setting that
            // directly follows another would be missed.
            bool readNext = true;
            while (!readNext || reader.Read()) {
                readNext = true;

                // Stops at the closing tag of this element and leaves the reader on it.
                if (reader.NodeType == XmlNodeType.EndElement
                    && reader.Name == TagName) {
                    break;
                }

                // An empty setting element is passed over, so that setting keeps its current
                // value.
                if (reader.NodeType != XmlNodeType.Element
                    || reader.IsEmptyElement) {
                    continue;
                }

                // Content that is not a number throws; settings read before that point are already
                // assigned.
                if ("minNumberOfSpikesInBurst" == reader.Name) {
                    this.MinNumberOfSpikesInBurst
                        = reader.ReadElementContentAsInt();
                } else if ("minBurstDuration" == reader.Name) {
                    this.MinBurstDuration = reader.ReadElementContentAsLong();
                } else if ("maxStartInterSpikeInterval" == reader.Name) {
                    this.MaxStartInterSpikeInterval
                        = reader.ReadElementContentAsLong();
                } else if ("maxEndInterSpikeInterval" == reader.Name) {
                    this.MaxEndInterSpikeInterval
                        = reader.ReadElementContentAsLong();
                } else if ("maxMergeInterval" == reader.Name) {
                    this.MaxMergeInterval = reader.ReadElementContentAsLong();
                } else {
                    // Unknown elements are not skipped as a subtree: the loop steps into their
                    // content node by node.
                    continue;
                }

                // The reader already stands on the node after the element read.
                readNext = false;
            }
        }
    }
}
