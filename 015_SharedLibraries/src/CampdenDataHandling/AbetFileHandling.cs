using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CaldaNor;
using LiEvent;

namespace CampdenDataHandling
{
    /// <summary>
    /// Finds and reads the Campden ABET event files (and the session videos) that belong to a recording.
    /// </summary>
    public class AbetFileHandling
    {
        /// <summary>
        /// Search pattern of ABET event files.
        /// </summary>
        private const string AbetFilePattern = "*.csv";

        /// <summary>
        /// Search pattern of session video files.
        /// </summary>
        private const string VideoFilePattern = "*.wmv";

        private readonly Events events;

        /// <summary>
        /// Opens an ABET event file.
        /// </summary>
        /// <param name="abetEventFilePath"> path of the ABET file </param>
        public AbetFileHandling(string abetEventFilePath)
        {
            events = Events.FromFile(abetEventFilePath);
        }

        /// <summary>
        /// Gets the event (marker) names of the file, each once, in file order.
        /// </summary>
        /// <returns> the event names </returns>
        public List<string> GetTormeraEventNames()
        {
            return GetCampdenEventNames(events);
        }

        /// <summary>
        /// Sets the length of the ABET session measured on the recording's clock; the clock corrected event times are scaled onto it.
        /// </summary>
        /// <param name="correctionDuration"> duration in µs </param>
        public void SetCorrectionDuration(long correctionDuration)
        {
            events.CorrectionDuration = correctionDuration;
        }

        /// <summary>
        /// Gets the events of one event name as (time stamp, duration) in µs.
        /// </summary>
        /// <param name="markerIndex"> index of the event name in <see cref="GetTormeraEventNames"/> </param>
        /// <param name="useClockCorrection"> true: the times scaled onto the correction duration </param>
        /// <returns> the events in file order </returns>
        public List<Tuple<long, long>> GetAllEventsForMarkerIndex(int markerIndex, bool useClockCorrection)
        {
            string eventName = GetCampdenEventNames(events)[markerIndex];
            var allEvents = new List<Tuple<long, long>>();

            foreach (var marker in events.GetMarkers())
            {
                if (marker.Name != eventName)
                {
                    continue;
                }

                if (useClockCorrection)
                {
                    allEvents.Add(new Tuple<long, long>(marker.StartTimeScaled, marker.DurationScaled));
                }
                else
                {
                    allEvents.Add(new Tuple<long, long>(marker.StartTime, marker.Duration));
                }
            }

            return allEvents;
        }

        /// <summary>
        /// Gets the event (marker) names of an event file, each once, in file order.
        /// </summary>
        /// <param name="abetEvents"> the event file </param>
        /// <returns> the event names </returns>
        public static List<string> GetCampdenEventNames(Events abetEvents)
        {
            return abetEvents.GetMarkers().Select(marker => marker.Name).Distinct().ToList();
        }

        /// <summary>
        /// Lists the ABET files of a directory with their session identifiers.
        /// </summary>
        /// <param name="directory"> directory to search </param>
        /// <returns> fail if the directory does not exist; the files (path, session identifier) </returns>
        public static Tuple<ResultTuple, List<Tuple<string, CampdenSessionIdentifier>>> ListAbetFiles(string directory)
        {
            var abetFiles = new List<Tuple<string, CampdenSessionIdentifier>>();

            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            {
                return new Tuple<ResultTuple, List<Tuple<string, CampdenSessionIdentifier>>>(
                    ResultTuple.CreateFailTuple("ABET file directory not found: " + directory), abetFiles);
            }

            foreach (string fileName in Directory.GetFiles(directory, AbetFilePattern).OrderBy(name => name))
            {
                Events abetEvents;
                try
                {
                    abetEvents = Events.FromFile(fileName);
                }
                catch (InvalidDataException)
                {
                    continue; // another kind of file
                }
                catch (IOException e)
                {
                    System.Diagnostics.Trace.TraceWarning("Could not read ABET file " + fileName + ": " + e.Message);
                    continue;
                }

                var sessionIdentifier = new CampdenSessionIdentifier(abetEvents.SessionIdentifier);
                sessionIdentifier.AbetFilename = fileName;
                abetFiles.Add(new Tuple<string, CampdenSessionIdentifier>(fileName, sessionIdentifier));
            }

            return new Tuple<ResultTuple, List<Tuple<string, CampdenSessionIdentifier>>>(ResultTuple.CreateOkTuple(), abetFiles);
        }

        /// <summary>
        /// Lists the video files in the data directory and in the video directory with its subdirectories.
        /// </summary>
        /// <param name="dataDirectory"> directory of the recording </param>
        /// <param name="pathToVideoFiles"> base directory of the video files </param>
        /// <returns> the video files </returns>
        public static List<TormeraVideoFileInfo> ListVideoFiles(string dataDirectory, string pathToVideoFiles)
        {
            var videoFiles = new List<string>();

            if (!string.IsNullOrEmpty(dataDirectory) && Directory.Exists(dataDirectory))
            {
                videoFiles.AddRange(Directory.GetFiles(dataDirectory, VideoFilePattern));
            }

            if (!string.IsNullOrEmpty(pathToVideoFiles) && Directory.Exists(pathToVideoFiles))
            {
                videoFiles.AddRange(Directory.GetFiles(pathToVideoFiles, VideoFilePattern, SearchOption.AllDirectories));
            }

            return videoFiles.Select(Path.GetFullPath).Distinct().Select(name => new TormeraVideoFileInfo { Filename = name }).ToList();
        }

        /// <summary>
        /// Looks for the ABET file whose session identifier names the recording, first in the data directory, then in the ABET directory,
        /// and for the video file the identifier names, in its own directory, the video directory and the data directory.
        /// </summary>
        /// <param name="dataFileGuid"> Guid of the recording </param>
        /// <param name="dataFilePath"> directory of the recording </param>
        /// <param name="abetDataFilePath"> directory of the ABET files </param>
        /// <param name="videoDataFilePath"> directory of the video files </param>
        /// <param name="campdenSessionIdentifier"> set to the identifier of the ABET file found </param>
        /// <param name="abetFileName"> set to the path of the ABET file found </param>
        /// <param name="videoFileName"> set to the path of the video file found </param>
        /// <param name="missingAbetFile"> true if no ABET file names the recording </param>
        /// <param name="missingVideoFile"> true if no video file was found </param>
        public static void CheckIfAbetFileIsFound(Guid dataFileGuid, string dataFilePath, string abetDataFilePath, string videoDataFilePath,
            ref CampdenSessionIdentifier campdenSessionIdentifier, ref string abetFileName, ref string videoFileName,
            out bool missingAbetFile, out bool missingVideoFile)
        {
            missingAbetFile = true;
            missingVideoFile = true;

            CampdenSessionIdentifier found = null;
            foreach (string directory in new[] { dataFilePath, abetDataFilePath }.Distinct())
            {
                var listResult = ListAbetFiles(directory);
                if (!listResult.Item1.IsOK())
                {
                    continue;
                }

                found = listResult.Item2.Select(abetFile => abetFile.Item2).FirstOrDefault(sid => sid.IsValid && sid.Guid == dataFileGuid);
                if (found != null)
                {
                    break;
                }
            }

            if (found == null)
            {
                return;
            }

            campdenSessionIdentifier = found;
            abetFileName = found.AbetFilename;
            missingAbetFile = false;

            if (string.IsNullOrEmpty(found.VideoFilename))
            {
                return;
            }

            foreach (string directory in new[] { found.PathToVideoFiles, videoDataFilePath, dataFilePath })
            {
                if (string.IsNullOrEmpty(directory))
                {
                    continue;
                }

                string candidate = Path.Combine(directory, found.VideoFilename);
                if (File.Exists(candidate))
                {
                    videoFileName = candidate;
                    missingVideoFile = false;
                    return;
                }
            }
        }
    }
}
