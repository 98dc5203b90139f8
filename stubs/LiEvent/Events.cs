// Stand-in for LiEvent, Campden Instruments' library for ABET event files (no registry serves it),
// written from this project's callers (CampdenDataHandling.AbetFileHandling in 015_SharedLibraries,
// AldaDex.TormeraFileSelector in 001, the explorers of 005). It reads and writes the event file the way
// its callers use it: a text file with one "Name,Value" information line each (the callers read
// "Database", "Date/Time" and "Environment"; "Session Identifier" links the file to a recording,
// "Session Duration" is the length of the ABET session in seconds), then the line
// "Marker,Start Time,Duration" and one line "name,start,duration" per marker, times in seconds from
// the start of the session. The callers get the times in µs; with a correction duration set (the
// length of the session measured on the recording's clock), the scaled times are stretched from the
// session duration onto it.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace LiEvent
{
    /// <summary>
    /// The information lines and markers of an ABET event file.
    /// </summary>
    public class Events
    {
        /// <summary>
        /// Line that ends the information lines and heads the marker lines.
        /// </summary>
        public const string MarkerHeader = "Marker,Start Time,Duration";

        private const string SessionIdentifierName = "Session Identifier";
        private const string SessionDurationName = "Session Duration";

        private readonly List<Information> information = new List<Information>();
        private readonly List<Marker> markers = new List<Marker>();

        /// <summary>
        /// Identifier of the recording the file belongs to; empty if none.
        /// </summary>
        public string SessionIdentifier
        {
            get
            {
                var item = information.FirstOrDefault(i => i.Name == SessionIdentifierName);
                return item == null ? string.Empty : item.Value;
            }

            set
            {
                var item = information.FirstOrDefault(i => i.Name == SessionIdentifierName);
                if (item == null)
                {
                    information.Add(new Information(SessionIdentifierName, value ?? string.Empty));
                }
                else
                {
                    item.Value = value ?? string.Empty;
                }
            }
        }

        /// <summary>
        /// Length of the ABET session in µs (0 if the file does not give it).
        /// </summary>
        public long SessionDuration
        {
            get
            {
                var item = information.FirstOrDefault(i => i.Name == SessionDurationName);
                return item == null ? 0L : SecondsToMicroseconds(item.Value);
            }
        }

        /// <summary>
        /// Length of the session on the recording's clock in µs; 0 leaves the scaled times unscaled.
        /// </summary>
        public long CorrectionDuration { get; set; }

        /// <summary>
        /// Reads an event file.
        /// </summary>
        /// <exception cref="InvalidDataException">the file has no marker header or a malformed line</exception>
        public static Events FromFile(string fileName)
        {
            var events = new Events();
            bool inMarkers = false;

            foreach (string line in File.ReadAllLines(fileName))
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }

                if (!inMarkers)
                {
                    if (line.Trim() == MarkerHeader)
                    {
                        inMarkers = true;
                        continue;
                    }

                    int comma = line.IndexOf(',');
                    if (comma < 0)
                    {
                        throw new InvalidDataException("Not an ABET information line: " + line);
                    }

                    events.information.Add(new Information(line.Substring(0, comma).Trim(), line.Substring(comma + 1).Trim()));
                }
                else
                {
                    int durationComma = line.LastIndexOf(',');
                    int startComma = durationComma > 0 ? line.LastIndexOf(',', durationComma - 1) : -1;
                    if (startComma < 0)
                    {
                        throw new InvalidDataException("Not an ABET marker line: " + line);
                    }

                    events.markers.Add(new Marker(events,
                        line.Substring(0, startComma).Trim(),
                        SecondsToMicroseconds(line.Substring(startComma + 1, durationComma - startComma - 1)),
                        SecondsToMicroseconds(line.Substring(durationComma + 1))));
                }
            }

            if (!inMarkers)
            {
                throw new InvalidDataException("Not an ABET event file (no line \"" + MarkerHeader + "\"): " + fileName);
            }

            return events;
        }

        /// <summary>
        /// Writes the information lines and markers to a file.
        /// </summary>
        public void SaveFile(string fileName)
        {
            var lines = new List<string>();
            foreach (var item in information)
            {
                lines.Add(item.Name + "," + item.Value);
            }

            lines.Add(MarkerHeader);
            foreach (var marker in markers)
            {
                lines.Add(marker.Name + "," + MicrosecondsToSeconds(marker.StartTime) + "," + MicrosecondsToSeconds(marker.Duration));
            }

            File.WriteAllLines(fileName, lines);
        }

        /// <summary>
        /// The information lines of the file in file order.
        /// </summary>
        public IEnumerable<Information> GetInformation()
        {
            return information.ToList();
        }

        /// <summary>
        /// The markers of the file in file order.
        /// </summary>
        public IEnumerable<Marker> GetMarkers()
        {
            return markers.ToList();
        }

        internal long Scale(long time)
        {
            if (CorrectionDuration <= 0 || SessionDuration <= 0)
            {
                return time;
            }

            return (long)Math.Round((decimal)time * CorrectionDuration / SessionDuration);
        }

        private static long SecondsToMicroseconds(string seconds)
        {
            decimal value;
            if (!decimal.TryParse(seconds.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw new InvalidDataException("Not a time in seconds: " + seconds);
            }

            return (long)Math.Round(value * 1000000m);
        }

        private static string MicrosecondsToSeconds(long microseconds)
        {
            return (microseconds / 1000000m).ToString("0.######", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// An information line of an event file.
    /// </summary>
    public class Information
    {
        internal Information(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Name of the information, e.g. "Database".
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Value of the information.
        /// </summary>
        public string Value { get; internal set; }
    }

    /// <summary>
    /// A marker (a named event with a duration) of an event file.
    /// </summary>
    public class Marker
    {
        private readonly Events events;

        internal Marker(Events events, string name, long startTime, long duration)
        {
            this.events = events;
            Name = name;
            StartTime = startTime;
            Duration = duration;
        }

        /// <summary>
        /// Name of the marker.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Start from the start of the session in µs.
        /// </summary>
        public long StartTime { get; private set; }

        /// <summary>
        /// Duration in µs.
        /// </summary>
        public long Duration { get; private set; }

        /// <summary>
        /// Start on the recording's clock in µs (see <see cref="Events.CorrectionDuration"/>).
        /// </summary>
        public long StartTimeScaled
        {
            get { return events.Scale(StartTime); }
        }

        /// <summary>
        /// Duration on the recording's clock in µs (see <see cref="Events.CorrectionDuration"/>).
        /// </summary>
        public long DurationScaled
        {
            get { return events.Scale(Duration); }
        }
    }
}
