/*
 * Holds the record of one experiment run: an identifying GUID, start time, duration, test series,
 * cycles, markers, experiment settings and software and hardware info. It saves that record as an
 * indented XML file with the .bsl extension and reads it back. Reset starts a new run with a fresh
 * GUID. WriteXml saves the record and stores the written file in Path. ScanAndReadIfFound locates
 * a saved file by GUID and loads it into this instance. The file written here holds no cycle
 * entries, and reading clears the cycle dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using BetaScreen.Analysis;

namespace BetaScreen
{
    public partial class ExperimentLog
    {
        /// <summary>
        /// Written as the version attribute of the root element. On reading, files with a lower
        /// version drop data they lack: below 5 the duration is zeroed, below 4 the info sections
        /// are reset, and version 1 gets default settings.
        /// </summary>
        private const int C_FileVersion = 5;
        private const string C_ExperimentLog = @"ExperimentLog";
        private const string C_FileExtension = @".bsl";

        /// <summary>
        /// Passed to InfoSoftware and to the probe logs that ScanAndReadIfFound builds for each
        /// candidate file.
        /// </summary>
        private bool m_isOfflineInstrument;
        
        /// <summary>
        /// Guid.Empty until Reset or a successful read sets it. ScanAndReadIfFound matches files by
        /// this value.
        /// </summary>
        private Guid m_GUID;
        /// <summary>
        /// Null until WriteXml or m_ReadXml sets it; then it is the full file name, including the
        /// extension.
        /// </summary>
        private string m_Path;
        private DateTime m_DateTimeStart;
        private TimeSpan m_Duration;
        /// <summary>
        /// The dictionaries are readonly and are cleared and refilled in place, so callers holding
        /// a reference from a property see every later change.
        /// </summary>
        private readonly Dictionary<int, PropertyCompound> m_TestSeries;
        private readonly Dictionary<int, InfoCycle> m_ExperimentCycles;
        private readonly Dictionary<int, PropertyMarker> m_Markers;
        private SettingsExperiment m_ExperimentSettings;

        private readonly InfoSoftware m_InfoSoftware;
        private readonly InfoHardware m_InfoHardware;

        public Guid GUID
        {
            get { return m_GUID; }
            private set { m_GUID = value; }
        }
        public string Path
        {
            get { return m_Path; }
            private set { m_Path = value; }
        }
        public DateTime DateTimeStart
        {
            get { return m_DateTimeStart; }
            set { m_DateTimeStart = value; }
        }
        public TimeSpan Duration
        {
            get { return m_Duration; }
            set { m_Duration = value; }
        }
        public Dictionary<int, PropertyCompound> TestSeries
        {
            get { return m_TestSeries; }
        }
        public Dictionary<int, InfoCycle> ExperimentCycles
        {
            get { return m_ExperimentCycles; }
        }
        public Dictionary<int, PropertyMarker> Markers
        {
            get { return m_Markers; }
        }
        public SettingsExperiment ExperimentSettings
        {
            get { return m_ExperimentSettings; }
            private set { m_ExperimentSettings = value; }
        }
        public InfoSoftware SoftwareInfo
        {
            get { return m_InfoSoftware; }
        }
        public InfoHardware HardwareInfo
        {
            get { return m_InfoHardware; }
        }

        /// <summary>
        /// Leaves GUID as Guid.Empty; a caller needs Reset or a read to give the log an identity. A
        /// null headStageInfo is passed as is to InfoHardware.
        /// </summary>
        public ExperimentLog(SettingsExperiment settingsExperiment, bool isOfflineInstrument, InfoHeadstage headStageInfo = null)
        {
            this.m_isOfflineInstrument = isOfflineInstrument;
            this.m_GUID = Guid.Empty;
            this.m_Path = null;
            this.m_DateTimeStart = DateTime.MinValue;
            this.m_Duration = TimeSpan.Zero;
            this.m_TestSeries = new Dictionary<int, PropertyCompound>();
            this.m_ExperimentCycles = new Dictionary<int, InfoCycle>();
            this.m_Markers = new Dictionary<int, PropertyMarker>();
            this.ExperimentSettings = settingsExperiment;

            this.m_InfoSoftware = new InfoSoftware(isOfflineInstrument);
            this.m_InfoHardware = new InfoHardware(headStageInfo);
        }

        /// <summary>
        /// Clears the run data and issues a new GUID. Settings and the software and hardware info
        /// are kept as they are.
        /// </summary>
        public void Reset()
        {
            this.DateTimeStart = DateTime.MinValue;
            this.Duration = TimeSpan.Zero;
            this.TestSeries.Clear();
            this.ExperimentCycles.Clear();
            this.Markers.Clear();

            this.GUID = Guid.NewGuid();
            this.Path = null;
        }

        /// <summary>
        /// Builds one Interval per cycle that has a Measurement phase, in dictionary enumeration
        /// order, and skips the other cycles. Example: with three cycles where the second has no
        /// Measurement phase, the result holds two intervals, each from that phase's TimestampFrom
        /// to TimestampTo.
        /// </summary>
        public List<Interval> GetMeasurementIntervals()
        {
            List<Interval> measurementIntervals = new List<Interval>();
            foreach (var infoCycle in ExperimentCycles.Values)
            {
                if (infoCycle.Phases.ContainsKey(InfoPhase.enPhase.Measurement))
                {
                    Interval measurementInterval = new Interval(infoCycle.Phases[InfoPhase.enPhase.Measurement].CycleIndex);
                    measurementInterval.From = infoCycle.Phases[InfoPhase.enPhase.Measurement].TimestampFrom;
                    measurementInterval.To = infoCycle.Phases[InfoPhase.enPhase.Measurement].TimestampTo;
                    measurementIntervals.Add(measurementInterval);
                }
            }
            return measurementIntervals;

        }

        /// <summary>
        /// Appends .bsl to the given path; XmlWriter.Create creates or overwrites that file. The
        /// result is true whenever the method returns; I/O errors surface as exceptions, and in
        /// that case Path is not updated.
        /// </summary>
        public bool WriteXml(string pathWithoutFileExtension)
        {
            XmlWriterSettings settings = new XmlWriterSettings() { Indent = true, IndentChars = "\t" };
            string file = pathWithoutFileExtension + C_FileExtension;
            using (XmlWriter writer = XmlWriter.Create(file, settings))
            {
                writer.WriteStartElement(C_ExperimentLog);
                {
                    writer.WriteAttributeString(SettingsOfflineFile.C_Version, C_FileVersion.ToString());

                    writer.WriteElementString(C_GUID, this.GUID.ToString());
                    // This readable form is not parsed on reading; only the Ticks element below
                    // restores the start time exactly.
                    writer.WriteElementString(C_DateTimeStart, this.DateTimeStart.ToString(@"yyyy-MM-dd-HH:mm:ss"));

                    writer.WriteElementString(C_DateTimeStart+"Ticks", this.DateTimeStart.Ticks.ToString());

                    // Uses truncated total hours so that runs longer than a day keep counting
                    // hours. Example: 1 day 2 h 5 min 9 s gives TotalHours 26.08, so the text is
                    // "26:05:09". Reading uses the Ticks element instead.
                    string duration = ((long)this.Duration.TotalHours).ToString(@"00") + ":" + this.Duration.Minutes.ToString(@"00") + ":" + this.Duration.Seconds.ToString(@"00");
                    writer.WriteElementString(C_Duration, duration);
                    writer.WriteElementString(C_Duration + "Ticks", this.Duration.Ticks.ToString());

                    writer.WriteStartElement(C_PropertySeries);
                    {
                        // The reader relies on this Count to know how many entries to read. When
                        // the count is zero the element is written self-closing.
                        writer.WriteAttributeString(C_Count, this.TestSeries.Count.ToString());

                        foreach (PropertyCompound compound in this.TestSeries.Values)
                        {
                            compound.Write(writer);
                        }
                    }
                    writer.WriteEndElement();

                    writer.WriteStartElement(C_Markers);
                    {
                        writer.WriteAttributeString(C_Count, this.Markers.Count.ToString());

                        foreach (PropertyMarker marker in this.Markers.Values)
                        {
                            marker.Write(writer);
                        }
                    }
                    writer.WriteEndElement();

                    writer.WriteStartElement(C_ExperimentSettings);
                    {
                        ExperimentSettings.Write(writer);
                    }
                    writer.WriteEndElement();

                    writer.WriteStartElement(C_InfoSections);
                    {
                        this.SoftwareInfo.Write(writer);
                        this.HardwareInfo.Write(writer);
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.Flush();
                writer.Close();
            }
            this.Path = file;
            return true;
        }

        /// <summary>
        /// Any exception ends the read silently. Fields already read keep their new values, and
        /// Path is set only if the whole read succeeds.
        /// </summary>
        private void m_ReadXml(string xmlFile)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(xmlFile))
                {
                    // IsStartElement then moves past the XML declaration and whitespace to the
                    // root element.
                    reader.Read();// ignoring "start document" element
                    if ((reader.IsStartElement()) && (reader.Name == C_ExperimentLog))
                    {
                        // A root element without attributes counts as version 1.
                        int? logfileVersion = 1;
                        if (reader.HasAttributes)
                            logfileVersion = int.Parse(reader.GetAttribute(SettingsOfflineFile.C_Version));

                        // The collections are emptied before filling, so a read replaces them
                        // rather than merging. GUID, start time and duration change only if their
                        // elements are present.
                        this.TestSeries.Clear();
                        this.ExperimentCycles.Clear();
                        this.Markers.Clear();

                        while (reader.Read())
                        {
                            if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == C_ExperimentLog))
                                break;
                            // Self-closing elements are skipped here, such as a Markers element
                            // with Count 0, so empty collections stay empty.
                            if ((reader.NodeType == XmlNodeType.Element) && (reader.IsEmptyElement == false))
                            {
                                if (reader.Name == C_GUID)
                                {
                                    // ReadElementContentAs leaves the reader after the end tag,
                                    // and the loop's next Read passes over that node. In indented
                                    // files that node is whitespace.
                                    this.GUID = Guid.Parse(reader.ReadElementContentAsString());
                                }
                                else if (reader.Name == C_DateTimeStart + "Ticks")
                                {
                                    // Restores the exact start time from the ticks; the formatted
                                    // date element is ignored.
                                    this.DateTimeStart = new DateTime(reader.ReadElementContentAsLong());
                                }
                                else if (reader.Name == C_Duration + "Ticks")
                                {
                                    this.Duration = new TimeSpan(reader.ReadElementContentAsLong());
                                }
                                else if (reader.Name == C_PropertySeries)
                                {
                                    // Each compound's Read consumes one entry, which is keyed by
                                    // its own Index. A duplicate Index makes Add throw, and the
                                    // catch then ends the read.
                                    int count = int.Parse(reader.GetAttribute(C_Count));
                                    for (int i = 0; i < count; i++)
                                    {
                                        PropertyCompound compound = new PropertyCompound();
                                        compound.Read(reader);
                                        this.TestSeries.Add(compound.Index, compound);
                                    }
                                }
                                else if (reader.Name == C_InfoSections)
                                {
                                    this.SoftwareInfo.Read(reader);
                                    this.HardwareInfo.Read(reader);
                                }
                                else if (reader.Name == C_Markers)
                                {
                                    int count = int.Parse(reader.GetAttribute(C_Count));
                                    for (int i = 0; i < count; i++)
                                    {
                                        // Each marker is read into a new object and keyed by the
                                        // Index that it read.
                                        PropertyMarker marker = new PropertyMarker(-1, -1, 0, 0);
                                        marker.Read(reader);
                                        this.Markers.Add(marker.Index, marker);
                                    }
                                }
                                else if (reader.Name == C_ExperimentSettings)
                                {
                                    // Reads into the existing settings object, so the instance
                                    // given to the constructor is changed in place.
                                    this.ExperimentSettings.Read(reader);
                                }
                            }
                        }
                        // Durations from files older than version 5 are discarded, whatever the
                        // file held.
                        if(logfileVersion < 5) this.Duration = TimeSpan.Zero;
                        
                        if (logfileVersion < 4)
                        {
                            this.SoftwareInfo.Reset();
                            this.HardwareInfo.Reset();
                        }
                        if (logfileVersion == 1)
                        {
                            // Unlike the other fallbacks, this replaces the settings reference
                            // itself instead of changing it in place.
                            this.ExperimentSettings = new SettingsExperiment();
                        }
                    }
                }
                this.Path = xmlFile;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Looks only at the top level of the directory and matches the extension case-sensitively.
        /// It fully parses each .bsl file into a separate log just to compare its GUID, then reads
        /// the first match a second time into this instance. Returns false when nothing matches,
        /// leaving this log unchanged.
        /// </summary>
        public bool ScanAndReadIfFound(string directory, Guid fileGuid)
        {
            bool foundFile = false;
            string[] files = Directory.GetFiles(directory);
            foreach (string file in files)
            {
                if (file.EndsWith(C_FileExtension))
                {
                    // The probe gets its own settings object, so parsing candidate files never
                    // touches this log's settings.
                    ExperimentLog rhs = new ExperimentLog(new SettingsExperiment(-1), m_isOfflineInstrument);
                    rhs.m_ReadXml(file);
                    if (rhs.GUID == fileGuid)
                    {
                        foundFile = true;
                        this.m_ReadXml(file);
                        break;
                    }
                }
            }
            return foundFile;
        }

        /// <summary>
        /// Copies everything from other into this instance. The collections are rebuilt with new
        /// element objects, while settings and the info sections are copied into the objects this
        /// log already holds.
        /// </summary>
        public void DeepCopy(ExperimentLog other)
        {
            this.GUID = other.GUID;
            this.Path = other.Path;
            this.DateTimeStart = other.DateTimeStart;
            this.Duration = other.Duration;
            this.TestSeries.Clear();
            foreach(KeyValuePair<int, PropertyCompound> pair in other.TestSeries)
            {
                PropertyCompound newProperty = new PropertyCompound();
                newProperty.DeepCopy(pair.Value);
                this.TestSeries.Add(pair.Key, newProperty);
            }
            this.ExperimentCycles.Clear();
            foreach (KeyValuePair<int, InfoCycle> pair in other.ExperimentCycles)
            {
                // Each cycle is created with its source index before its contents are copied.
                InfoCycle newCycle = new InfoCycle(pair.Value.Index);
                newCycle.DeepCopy(pair.Value);
                this.ExperimentCycles.Add(pair.Key, newCycle);
            }
            this.Markers.Clear();
            foreach (PropertyMarker marker in other.Markers.Values)
            {
                // Markers are rebuilt through the constructor, with Title and Note set afterwards.
                this.Markers.Add(marker.Index, new PropertyMarker(marker.Index, marker.ExperimentID, marker.TimeStampDacq, marker.TimeStampExperiment) { Title = marker.Title, Note = marker.Note });
            }
            this.ExperimentSettings.DeepCopy(other.ExperimentSettings);
            this.SoftwareInfo.DeepCopy(other.SoftwareInfo);
            this.HardwareInfo.DeepCopy(other.HardwareInfo);
        }
    }
}
