using System;
using System.IO;

namespace CampdenDataHandling
{
    /// <summary>
    /// Links an ABET file to a recording: the recording's Guid and the session's video file.<br/>
    /// Written into the ABET file as its session identifier (<see cref="GetSessionIdentifierString"/>).
    /// </summary>
    public class CampdenSessionIdentifier
    {
        private const char Separator = '|';

        /// <summary>
        /// Guid of the recording; empty if the ABET file belongs to no recording.
        /// </summary>
        public Guid Guid { get; set; }

        /// <summary>
        /// Path of the ABET file.
        /// </summary>
        public string AbetFilename { get; set; }

        /// <summary>
        /// Directory of the video file.
        /// </summary>
        public string PathToVideoFiles { get; set; }

        /// <summary>
        /// File name of the video file.
        /// </summary>
        public string VideoFilename { get; set; }

        /// <summary>
        /// True if the identifier names a recording.
        /// </summary>
        public bool IsValid
        {
            get { return Guid != Guid.Empty; }
        }

        /// <summary>
        /// Constructs the identifier of a recording.
        /// </summary>
        /// <param name="guid"> Guid of the recording </param>
        /// <param name="writeToFile"> true for an identifier that its caller writes into the ABET file </param>
        /// <param name="abetFilename"> path of the ABET file </param>
        /// <param name="videoFilename"> path of the video file, or empty </param>
        public CampdenSessionIdentifier(Guid guid, bool writeToFile, string abetFilename, string videoFilename)
        {
            Guid = guid;
            AbetFilename = abetFilename;
            PathToVideoFiles = string.IsNullOrEmpty(videoFilename) ? string.Empty : Path.GetDirectoryName(videoFilename);
            VideoFilename = string.IsNullOrEmpty(videoFilename) ? string.Empty : Path.GetFileName(videoFilename);
        }

        /// <summary>
        /// Constructs the identifier from the session identifier string of an ABET file; an empty string gives an identifier of no recording.
        /// </summary>
        /// <param name="sessionIdentifier"> session identifier string </param>
        public CampdenSessionIdentifier(string sessionIdentifier)
        {
            Guid = Guid.Empty;
            AbetFilename = string.Empty;
            PathToVideoFiles = string.Empty;
            VideoFilename = string.Empty;

            if (string.IsNullOrEmpty(sessionIdentifier))
            {
                return;
            }

            string[] parts = sessionIdentifier.Split(Separator);
            Guid guid;
            if (Guid.TryParse(parts[0], out guid))
            {
                Guid = guid;
            }

            if (parts.Length > 2)
            {
                PathToVideoFiles = parts[1];
                VideoFilename = parts[2];
            }
        }

        /// <summary>
        /// Gets the string written into the ABET file: Guid, video directory and video file name; empty for an identifier of no recording.
        /// </summary>
        /// <returns> the session identifier string </returns>
        public string GetSessionIdentifierString()
        {
            if (!IsValid)
            {
                return string.Empty;
            }

            return string.Join(Separator.ToString(), Guid.ToString(), PathToVideoFiles ?? string.Empty, VideoFilename ?? string.Empty);
        }
    }
}
