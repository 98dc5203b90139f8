using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SmartBRANELORInterface
{
    /// <summary>
    /// Reads the events of a Panlab SMART event file (a SMART report saved as .csv).
    /// The file starts with the rows of the <see cref="Header"/>, each beginning with "#"; the row
    /// "# Event Names" lists the events as "ID:Name" pairs separated by ';'. Further rows beginning
    /// with "#" are comments. Every other non-empty row is one event:
    /// "Trial ID;Trial Name;Event ID;Start Time;Duration", the times in ms.
    /// </summary>
    public class SmartEvents : IDisposable
    {
        private const string commentChar = "#";
        private const char separator = ';';

        private Header header;
        private readonly Dictionary<int, string> eventNames = new Dictionary<int, string>();
        private readonly Dictionary<int, string> trialNames = new Dictionary<int, string>();
        private readonly Dictionary<int, SortedDictionary<int, List<Marker>>> markers = new Dictionary<int, SortedDictionary<int, List<Marker>>>();

        /// <summary>
        /// GUID of the BRANELOR recording the events belong to.
        /// </summary>
        public Guid BRANELORGuid { get; set; }

        /// <summary>
        /// Path of the video the events were taken from.
        /// </summary>
        public string VideoFilePath { get; set; }

        /// <summary>
        /// Checks that the file exists and has the header rows the events are read with.
        /// </summary>
        public bool ValidateFile(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return false;
            }

            var fileHeader = GetFileHeader(fileName, commentChar);
            int number;
            return fileHeader != null
                && !string.IsNullOrEmpty(fileHeader.ReportType)
                && !string.IsNullOrEmpty(fileHeader.EventNamesList)
                && int.TryParse(fileHeader.NumberOfTrials, NumberStyles.Integer, CultureInfo.InvariantCulture, out number);
        }

        /// <summary>
        /// Reads the header rows at the top of a file.
        /// </summary>
        /// <returns>The header, null if the file has no header row</returns>
        public Header GetFileHeader(string fileName, string commentChar)
        {
            var fileHeader = new Header();
            bool found = false;
            foreach (var row in File.ReadLines(fileName))
            {
                if (row.StartsWith(commentChar))
                {
                    found |= fileHeader.IsHeaderRow(row);
                }
                else if (row.Trim().Length > 0)
                {
                    break;
                }
            }
            return found ? fileHeader : null;
        }

        /// <summary>
        /// Reads header and events of a file; the events of a file read before are dropped.
        /// </summary>
        /// <exception cref="FormatException">If the header or an event row can't be read</exception>
        public void GetSmartEventsFromFile(string fileName)
        {
            Clear();

            header = GetFileHeader(fileName, commentChar);
            if (header == null || string.IsNullOrEmpty(header.EventNamesList))
            {
                throw new FormatException("No event names in the header of " + fileName);
            }

            foreach (var pair in header.EventNamesList.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries))
            {
                var idAndName = pair.Split(new[] { ':' }, 2);
                if (idAndName.Length != 2)
                {
                    throw new FormatException("Event name without ID: " + pair);
                }
                eventNames[ParseInt(idAndName[0])] = idAndName[1].Trim();
            }

            foreach (var row in File.ReadLines(fileName))
            {
                if (row.StartsWith(commentChar) || row.Trim().Length == 0)
                {
                    continue;
                }

                var fields = row.Split(separator);
                if (fields.Length != 5)
                {
                    throw new FormatException("Event row with " + fields.Length + " instead of 5 fields: " + row);
                }

                int trialID = ParseInt(fields[0]);
                int eventID = ParseInt(fields[2]);
                if (!eventNames.ContainsKey(eventID))
                {
                    throw new FormatException("Event ID " + eventID + " is not in the event names: " + row);
                }

                trialNames[trialID] = fields[1].Trim();
                if (!markers.ContainsKey(trialID))
                {
                    markers[trialID] = new SortedDictionary<int, List<Marker>>();
                }
                if (!markers[trialID].ContainsKey(eventID))
                {
                    markers[trialID][eventID] = new List<Marker>();
                }
                markers[trialID][eventID].Add(new Marker { StartTime = ParseInt(fields[3]), Duration = ParseInt(fields[4]) });
            }
        }

        /// <summary>
        /// Number of trials given in the header of the file read.
        /// </summary>
        public int GetNumberOfTrials()
        {
            return header == null ? 0 : ParseInt(header.NumberOfTrials);
        }

        /// <summary>
        /// Name of a trial (IDs start at 1), empty if the trial has no events.
        /// </summary>
        public string GetTrialName(int trialID)
        {
            string name;
            return trialNames.TryGetValue(trialID, out name) ? name : string.Empty;
        }

        /// <summary>
        /// IDs of the events that occur in a trial, in ascending order.
        /// </summary>
        public List<int> GetEventsByTrial(int trialID)
        {
            return markers.ContainsKey(trialID) ? markers[trialID].Keys.ToList() : new List<int>();
        }

        /// <summary>
        /// Name of an event as listed in the header.
        /// </summary>
        public string GetEventName(int eventID)
        {
            return eventNames[eventID];
        }

        /// <summary>
        /// Occurrences of an event in a trial, in the order of the file.
        /// </summary>
        public List<Marker> GetEventMarkersByID(int trialID, int eventID)
        {
            if (markers.ContainsKey(trialID) && markers[trialID].ContainsKey(eventID))
            {
                return markers[trialID][eventID];
            }
            return new List<Marker>();
        }

        public void Dispose()
        {
            Clear();
        }

        private void Clear()
        {
            header = null;
            eventNames.Clear();
            trialNames.Clear();
            markers.Clear();
        }

        private static int ParseInt(string text)
        {
            return int.Parse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }
    }
}
