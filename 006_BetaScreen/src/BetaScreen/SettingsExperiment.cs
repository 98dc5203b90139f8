/*
 * Holds one experiment's user settings and saves them as a versioned XML element: the flow, a dose
 * series keyed by step index, temperature control, analysis and lab book. Construction fills the
 * series with the default decade doses. SetPredefinedSeries, CopyUserConfigFrom and DeepCopy each
 * replace the series, and only the first two raise EvtSeriesChanged. Write emits lab book, flow,
 * series, analysis and temperature in that order, and Read consumes them in the same order, so the
 * two must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace BetaScreen
{
    public class SettingsExperiment
    {
        const int cFileFormatVersion_v1 = 1;
        const string cXmlTag_SettingsExperiment = "SettingsExperiment";
        const string cXmlTag_PredefinedSeries = "PredefinedSeries";

        /// <summary>
        /// Raised after SetPredefinedSeries and CopyUserConfigFrom replace the series, but not
        /// after DeepCopy or Read.
        /// </summary>
        public event Action EvtSeriesChanged;

        public PropertyExperimentFlow ExperimentFlow { get; private set; }

        public Dictionary<int, PropertyCompound> PredefinedSeries { get; private set; }

        public TemperatureControl.PropertyTemperatureControl TemperatureControl { get; private set; }

        public Analysis.PropertyAnalysis Analysis { get; private set; }

        public PropertyLabBook LabBook { get; private set; }

        /// <summary>
        /// An instance built without parameters uses id -1 for its temperature and analysis
        /// settings.
        /// </summary>
        public SettingsExperiment() : this(-1) { }

        public SettingsExperiment(int id)
        {
            ExperimentFlow = new PropertyExperimentFlow();
            PredefinedSeries = new Dictionary<int, PropertyCompound>();
            TemperatureControl = new TemperatureControl.PropertyTemperatureControl(id);
            Analysis = new Analysis.PropertyAnalysis(id);
            LabBook = new PropertyLabBook();

            // Starts with the decade series from 0 up to 10^8, passing the compound as a non-null
            // string so that every step gets a compound assigned.
            SetPredefinedSeries(GetDefault1To10Doses(), "");
        }

        /// <summary>
        /// Builds twelve steps, keys 0 to 11, from the half-decade dose table, so step 3 gets dose
        /// 3000. A null compound leaves each step's Compound at the default that PropertyCompound
        /// gives it.
        /// </summary>
        public Dictionary<int, PropertyCompound> GetDefault1To3Series(string compound = null)
        {
            Dictionary<int, PropertyCompound> seriesSetting = new Dictionary<int, PropertyCompound>();

            foreach (var doseSetting in GetDefault1To3Doses())
            {
                seriesSetting.Add(doseSetting.Key, new PropertyCompound()
                {
                    Index = doseSetting.Key,
                    Dose = doseSetting.Value
                });
            }

            if (compound != null)
            {
                foreach (var serie in seriesSetting.Values)
                {
                    serie.Compound = compound;
                }
            }

            return seriesSetting;
        }

        /// <summary>
        /// Alternates 1 and 3 times powers of ten: 0, 300, 1000, 3000 and so on, up to 30000000 at
        /// key 11. Math.Pow returns a double, which is cast to long before the multiply.
        /// </summary>
        Dictionary<int, long> GetDefault1To3Doses()
        {
            return new Dictionary<int, long>()
            {
                { 0, 0},
                { 1, 3 * (long)Math.Pow(10.0, 2.0)},
                { 2, 1 * (long)Math.Pow(10.0, 3.0)},
                { 3, 3 * (long)Math.Pow(10.0, 3.0)},
                { 4, 1 * (long)Math.Pow(10.0, 4.0)},
                { 5, 3 * (long)Math.Pow(10.0, 4.0)},
                { 6, 1 * (long)Math.Pow(10.0, 5.0)},
                { 7, 3 * (long)Math.Pow(10.0, 5.0)},
                { 8, 1 * (long)Math.Pow(10.0, 6.0)},
                { 9, 3 * (long)Math.Pow(10.0, 6.0)},
                { 10, 1 * (long)Math.Pow(10.0, 7.0)},
                { 11, 3 * (long)Math.Pow(10.0, 7.0)}
            };
        }

        /// <summary>
        /// Built the same way as GetDefault1To3Series, but over the eight decade doses with keys 0
        /// to 7.
        /// </summary>
        public Dictionary<int, PropertyCompound> GetDefault1To10Series(string compound = null)
        {
            Dictionary<int, PropertyCompound> seriesSetting = new Dictionary<int, PropertyCompound>();

            foreach (var doseSetting in GetDefault1To10Doses())
            {
                seriesSetting.Add(doseSetting.Key, new PropertyCompound()
                {
                    Index = doseSetting.Key,
                    Dose = doseSetting.Value
                });
            }

            if (compound != null)
            {
                foreach (var serie in seriesSetting.Values)
                {
                    serie.Compound = compound;
                }
            }

            return seriesSetting;
        }

        /// <summary>
        /// Each key k above 0 holds 10^(k+1), so key 5 is 1000000 and key 7 is 100000000.
        /// </summary>
        Dictionary<int, long> GetDefault1To10Doses()
        {
            return new Dictionary<int, long>()
            {
                { 0, 0},
                { 1, 1 * (long)Math.Pow(10.0, 2.0)},
                { 2, 1 * (long)Math.Pow(10.0, 3.0)},
                { 3, 1 * (long)Math.Pow(10.0, 4.0)},
                { 4, 1 * (long)Math.Pow(10.0, 5.0)},
                { 5, 1 * (long)Math.Pow(10.0, 6.0)},
                { 6, 1 * (long)Math.Pow(10.0, 7.0)},
                { 7, 1 * (long)Math.Pow(10.0, 8.0)}
            };
        }

        /// <summary>
        /// The keys of doses must be exactly 0 to Count-1, because the loop looks them up by
        /// position. Keys 0, 1 and 3 would throw KeyNotFoundException at r = 2, after the old
        /// series has already been cleared.
        /// </summary>
        public void SetPredefinedSeries(Dictionary<int, long> doses, string compound = null)
        {
            PredefinedSeries.Clear();
            for (int r = 0; r < doses.Count; r++)
            {
                PropertyCompound cmp = new PropertyCompound()
                {
                    Index = r,
                };
                if (compound != null)
                {
                    cmp.Compound = compound;
                }
                cmp.Dose = doses[r];
                PredefinedSeries.Add(r, cmp);
            }
            EvtSeriesChanged?.Invoke();
        }

        public void CopyUserConfigFrom(SettingsExperiment settings)
        {
            ExperimentFlow.CopyUserConfigFrom(settings.ExperimentFlow);
            // Assigns a new dictionary of cloned compounds instead of clearing the current one, so
            // a reference taken earlier to the old dictionary no longer reflects these settings.
            // Later edits to the source do not reach the clones.
            PredefinedSeries = settings.PredefinedSeries.ToDictionary(s => s.Key, s => { PropertyCompound clone = new PropertyCompound(); clone.DeepCopy(s.Value); return clone; });
            EvtSeriesChanged?.Invoke();

            TemperatureControl.CopyUserConfigFrom(settings.TemperatureControl);
            Analysis.CopyUserConfigFrom(settings.Analysis);
            LabBook.CopyUserConfigFrom(settings.LabBook);
        }

        public void DeepCopy(SettingsExperiment other)
        {
            ExperimentFlow.DeepCopy(other.ExperimentFlow);

            // Clears and refills the existing dictionary with clones, keeping the same dictionary
            // instance, and raises no EvtSeriesChanged.
            PredefinedSeries.Clear();
            foreach (var serie in other.PredefinedSeries)
            {
                PropertyCompound clone = new PropertyCompound();
                clone.DeepCopy(serie.Value);
                PredefinedSeries.Add(serie.Key, clone);
            }

            TemperatureControl.DeepCopy(other.TemperatureControl);
            Analysis.DeepCopy(other.Analysis);
            LabBook.DeepCopy(other.LabBook);
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(cXmlTag_SettingsExperiment);
            // Version is written as 1, and Read parses it but does not branch on its value.
            writer.WriteAttributeString("Version", cFileFormatVersion_v1.ToString());

            LabBook.Write(writer);
            ExperimentFlow.Write(writer);

            writer.WriteStartElement(cXmlTag_PredefinedSeries);
            // Count tells Read how many compound elements to read back.
            writer.WriteAttributeString("Count", PredefinedSeries.Count.ToString());
            foreach (var serie in PredefinedSeries.Values)
            {
                serie.Write(writer);
            }
            writer.WriteEndElement(); // End PredefinedSeries

            Analysis.Write(writer);
            TemperatureControl.Write(writer);

            writer.WriteEndElement(); // End SettingsExperiment
        }

        public void Read(XmlReader reader)
        {
            // The first Read moves onto the first node. IsStartElement then skips whitespace
            // through MoveToContent, so Name holds the element's name.
            reader.Read();
            reader.IsStartElement();
            if (cXmlTag_SettingsExperiment != reader.Name)
            {
                // A root element with any other name aborts with FieldAccessException before any
                // setting is changed.
                throw new FieldAccessException("Wrong file format version");
            }
            // Throws if Version is missing or not an integer, and the parsed value is otherwise
            // unused.
            int.Parse(reader.GetAttribute("Version"));
            LabBook.Read(reader);
            ExperimentFlow.Read(reader);
            // Scans forward until the PredefinedSeries end tag, or until the SettingsExperiment
            // end tag if no series comes first.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == cXmlTag_SettingsExperiment)
                {
                    break;
                }
                else if (reader.Name == cXmlTag_PredefinedSeries)
                {
                    if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        break;
                    }
                    else if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    {
                        // Compounds are keyed by their stored Index, not by the order they are
                        // read, so two with the same index make Add throw ArgumentException. An
                        // empty PredefinedSeries element keeps the current series.
                        int count = int.Parse(reader.GetAttribute("Count"));
                        PredefinedSeries.Clear();
                        for (int i = 0; i < count; i++)
                        {
                            PropertyCompound cmp = new PropertyCompound();
                            cmp.Read(reader);
                            PredefinedSeries.Add(cmp.Index, cmp);
                        }
                    }
                }
            }
            // Analysis and temperature are read after the series, matching the order in Write.
            Analysis.Read(reader);
            TemperatureControl.Read(reader);

            // Skips whatever remains up to the SettingsExperiment end tag, so the reader is left
            // on this element's end tag.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == cXmlTag_SettingsExperiment)
                {
                    break;
                }
            }
        }
    }
}
