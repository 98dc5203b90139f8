/*
 * Holds the user settings for burst statistics and stores them as a versioned XML element. The
 * settings cover how bursts cut by an interval border are handled, how bursts spanning a whole
 * interval are handled, whether truncated bursts get full statistics, which statistical value
 * feeds the meta analysis, and a default region of interest size. The constructor and Reset set
 * the defaults. CopyUserConfigFrom and DeepCopy copy all five values from another instance. Read
 * restores the defaults before reading the XML, so values the XML does not assign keep their
 * defaults.
 */
using System;
using System.Xml;
using YAXLib;

namespace BetaScreen.Analysis
{
    public class PropertyStatistics
    {
        /// <summary>
        /// Truncate keeps an overlapping burst and counts only its part inside the measurement
        /// interval, while Exclude leaves the burst out of that interval's statistics.
        /// </summary>
        public enum enOverlapHandling
        {
            Truncate,
            Exclude
        }

        public enum enStatisticalValue
        {
            Mean,
            SampleVariance,
            StandardDeviation,
            Mininum,
            Maximum
        }

        /// <summary>
        /// Written as the SchemaVersion attribute; Read parses the attribute but does not compare
        /// it with this value.
        /// </summary>
        private const int XML_SCHEMA_VERSION = 3;
        private const string XML_NODE_NAME = "PropertyStatistics";

        /// <summary>
        /// 60 * 1,000,000 = 60,000,000; the cast turns the double literal 1E6 into a long before
        /// the multiplication, so the constant is a long.
        /// </summary>
        private const long DEFAULT_ROI_SIZE = 60 * (long)1E6; // Default region of interest size

        private enOverlapHandling mBorderOverlapBurstHandling;
        private enOverlapHandling mCompleteOverlapBurstHandling;
        private bool mDoCompleteAnalysisOnTruncatedBursts;
        private enStatisticalValue mStatisticalValueForMetaAnalysis;
        private long mDefaultRoiSize;

        public enOverlapHandling BorderOverlapBurstHandling
        {
            get { return mBorderOverlapBurstHandling; }
            set { mBorderOverlapBurstHandling = value; }
        }

        public enOverlapHandling CompleteOverlapBurstHandling
        {
            get { return mCompleteOverlapBurstHandling; }
            set { mCompleteOverlapBurstHandling = value; }
        }

        /// <summary>
        /// With YAXLib deserialization a missing element is not an error, and the property takes
        /// false.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool DoCompleteAnalysisOnTruncatedBursts
        {
            get { return mDoCompleteAnalysisOnTruncatedBursts; }
            set { mDoCompleteAnalysisOnTruncatedBursts = value; }
        }

        public enStatisticalValue StatisticalValueForMetaAnalysis
        {
            get { return mStatisticalValueForMetaAnalysis; }
            set { mStatisticalValueForMetaAnalysis = value; }
        }

        /// <summary>
        /// As above, a missing element falls back to DEFAULT_ROI_SIZE instead of raising an error.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = DEFAULT_ROI_SIZE)]
        public long DefaultRoiSize
        {
            get { return mDefaultRoiSize; }
            set { mDefaultRoiSize = value; }
        }

        public PropertyStatistics()
        {
            // A new instance therefore holds exactly the values Reset assigns.
            Reset();
        }

        public void Reset()
        {
            BorderOverlapBurstHandling = enOverlapHandling.Truncate;
            CompleteOverlapBurstHandling = enOverlapHandling.Truncate;
            DoCompleteAnalysisOnTruncatedBursts = false;

            StatisticalValueForMetaAnalysis = enStatisticalValue.Mean;
            DefaultRoiSize = DEFAULT_ROI_SIZE;
        }

        /// <summary>
        /// Copies all five settings; source must not be null, or the first property read throws a
        /// NullReferenceException.
        /// </summary>
        public void CopyUserConfigFrom(PropertyStatistics source)
        {
            BorderOverlapBurstHandling = source.BorderOverlapBurstHandling;
            CompleteOverlapBurstHandling = source.CompleteOverlapBurstHandling;
            DoCompleteAnalysisOnTruncatedBursts = source.DoCompleteAnalysisOnTruncatedBursts;

            StatisticalValueForMetaAnalysis = source.StatisticalValueForMetaAnalysis;
            DefaultRoiSize = source.DefaultRoiSize;
        }

        /// <summary>
        /// All fields are enums, a bool and a long, so copying them through CopyUserConfigFrom
        /// leaves no shared references between the two instances.
        /// </summary>
        public void DeepCopy(PropertyStatistics other)
        {
            CopyUserConfigFrom(other);
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(XML_NODE_NAME);
            writer.WriteAttributeString("SchemaVersion", XML_SCHEMA_VERSION.ToString());
            // Enums are written by their member names, for example Truncate, and the bool is
            // written as True or False.
            writer.WriteElementString("BorderOverlapBurstHandling", BorderOverlapBurstHandling.ToString());
            writer.WriteElementString("CompleteOverlapBurstHandling", CompleteOverlapBurstHandling.ToString());
            writer.WriteElementString("DoCompleteAnalysisOnTruncatedBursts", DoCompleteAnalysisOnTruncatedBursts.ToString());
            writer.WriteElementString("StatisticalValueForMetaAnalysis", StatisticalValueForMetaAnalysis.ToString());
            writer.WriteElementString("DefaultRoiSize", DefaultRoiSize.ToString());
            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            // The reader must stand just before the PropertyStatistics element: one Read, then
            // IsStartElement, which moves past whitespace and declarations to the next content
            // node.
            reader.Read();
            reader.IsStartElement();

            if ("PropertyStatistics" != reader.Name)
            {
                // Any other element name is rejected with a FieldAccessException.
                throw new FieldAccessException("Invalid PropertyStatistics file!");
            }

            // int.Parse throws when the SchemaVersion attribute is missing or is not an integer,
            // so such input fails before any value changes.
            int.Parse(reader.GetAttribute("SchemaVersion"));

            // Defaults are restored before parsing, so any setting the loop does not assign keeps
            // its Reset value.
            Reset();

            // Reads until the closing PropertyStatistics tag or the end of the input.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "PropertyStatistics")
                {
                    break;
                }

                // Empty elements such as a self-closing DefaultRoiSize are skipped and keep their
                // default value.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("BorderOverlapBurstHandling" == reader.Name)
                    {
                        continue;
                    }
                    if ("CompleteOverlapBurstHandling" == reader.Name)
                    {
                        continue;
                    }
                    if ("DoCompleteAnalysisOnTruncatedBursts" == reader.Name)
                    {
                        continue;
                    }
                    if ("StatisticalValueForMetaAnalysis" == reader.Name)
                    {
                        continue;
                    }
                    if ("DefaultRoiSize" == reader.Name)
                    {
                        // ReadElementContentAsLong parses the text and moves past the end tag;
                        // non-numeric content throws.
                        DefaultRoiSize = reader.ReadElementContentAsLong();
                    }
                }
            }
        }
    }
}
