/*
 * Groups a spike detector, a burst analyzer and statistics settings under one ID, and copies and
 * serializes them as a unit. Write emits a PropertyAnalysis element with a version attribute and
 * an ID child, followed by the three parts' own XML in a fixed order. Read expects that same
 * order: it locates the top element, reads the ID, hands the reader to each part's Read, then
 * advances to the closing tag.
 */
using System;
using System.Xml;
using System.Windows;

namespace BetaScreen.Analysis
{
    /// <summary>
    /// A wrapping analysis class that holds corresponding spike, burst and statistics property data. 
    /// It even can copy/deepCopy/XMLWrite/XMLRead itself if necessary. 
    /// </summary>
    public class PropertyAnalysis
    {
        /// <summary>
        /// Written as the version attribute of the top-level element.
        /// </summary>
        private const int version = 1;
        private const string TOP_LEVEL_NAME = "PropertyAnalysis";
        #region Properties
        /// <summary>
        /// Is -1 when the object is built with the parameterless constructor.
        /// </summary>
        private int _ID;
        /// <summary>
        /// ID which uniquely identifies device and stream that this belongs to
        /// </summary>
        public int ID
        {
            get { return _ID; }
            private set { _ID = value; }
        }
        PropertySpikeDetector _spikeDetector;
        public PropertySpikeDetector SpikeDetector
        {
            get { return _spikeDetector; }
            private set { _spikeDetector = value; }
        }
        PropertyBurstAnalyzer _burstAnalyzer;
        public PropertyBurstAnalyzer BurstAnalyzer
        {
            get { return _burstAnalyzer; }
            private set { _burstAnalyzer = value; }
        }
        PropertyStatistics _statistics;
        public PropertyStatistics Statistics
        {
            get { return _statistics; }
            private set { _statistics = value; }
        }


        #endregion Properties

        #region Constructors
        public PropertyAnalysis()
            : this(-1)
        { }
        public PropertyAnalysis(int id)
        {
            this.ID = id;
            SpikeDetector = new PropertySpikeDetector();
            BurstAnalyzer = new PropertyBurstAnalyzer();
            Statistics = new PropertyStatistics();
        }


        /// <summary>
        /// Copy over the user-configured settings only.
        /// </summary>
        /// <param name="source"></param>
        public void CopyUserConfigFrom(PropertyAnalysis source)
        {
            this.SpikeDetector.CopyUserConfigFrom(source.SpikeDetector);
            this.BurstAnalyzer.CopyUserConfigFrom(source.BurstAnalyzer);
            this.Statistics.CopyUserConfigFrom(source.Statistics);
        }

        /// <summary>
        /// Deep copy the spike detector, burst analyzer and statistics class
        /// </summary>
        /// <param name="other">Class containing all properties</param>
        public void DeepCopy(PropertyAnalysis other)
        {
            int tmp_id = other.ID;
            this.ID = tmp_id;
            this.SpikeDetector.DeepCopy(other.SpikeDetector);
            this.BurstAnalyzer.DeepCopy(other.BurstAnalyzer);
            this.Statistics.DeepCopy(other.Statistics);
        }

        #endregion Constructors

        #region XML support
        /// <summary>
        /// The order of the ID and the three parts here must match the order in which Read consumes
        /// them.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(PropertyAnalysis.TOP_LEVEL_NAME);
            writer.WriteAttributeString("version", PropertyAnalysis.version.ToString());
            writer.WriteElementString("ID", this.ID.ToString());
            this.SpikeDetector.Write(writer);
            this.BurstAnalyzer.Write(writer);
            this.Statistics.Write(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Throws FieldAccessException if the first start element is not PropertyAnalysis.
        /// int.Parse throws if the version attribute is missing or not an integer.
        /// </summary>
        public void Read(XmlReader reader)
        {
            while (reader.Read())  // go to (hopefully available) "PropertyAnalysis" element
            {
                if (reader.IsStartElement())
                {
                    if (PropertyAnalysis.TOP_LEVEL_NAME == reader.Name)
                    {
                        int version = int.Parse(reader.GetAttribute("version"));
                        break;
                    }
                    else
                    {
                        throw new System.FieldAccessException("Can't read");
                    }
                }
            }
            // Scans forward until the ID element or the closing PropertyAnalysis tag, whichever
            // comes first.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == PropertyAnalysis.TOP_LEVEL_NAME)
                {
                    break;
                }
                if (reader.Name == "ID" && reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    // ReadElementContentAsInt consumes the whole ID element, so the spike
                    // detector's Read starts on the node after it.
                    this.ID = reader.ReadElementContentAsInt();
                    break;
                }
            }
            this.SpikeDetector.Read(reader);
            this.BurstAnalyzer.Read(reader);
            this.Statistics.Read(reader);

            // Skips everything the parts left unread, stopping on the closing PropertyAnalysis tag
            // so that the next reader starts after this object.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name == PropertyAnalysis.TOP_LEVEL_NAME)
                    {
                        break;
                    }
                }
            }
        }

        #endregion XML support

    }
}
