using System;
using Branelor.DataStream;


namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// Header at the start of a BranelorRawFile: file magic and version, the MEA, the date and the program that wrote the file.
    /// </summary>
    public class FileHeader
    {
        public FileHeader()
        {
            // -1 means no recording header position is known. Reader stops walking the recording
            // header chain at -1, so a header left at this default yields no recordings.
            FPosFirstRecordingHdr = -1;

            Magic          = "";
            FileVersion    = -1;
            FileType       = "";
            MeaName        = "";
            MeaSN          = "";
            MeaLayout      = "";
            // Reader fills only DateTicks, so Date stays at MinValue for headers it reads.
            Date           = DateTime.MinValue;
            DateTicks      = 0;
            ProgramName    = "";
            ProgramVersion = "";
            Guid           = Guid.Empty;
            // Default tick unit is 10^-6 s. Reader replaces it only for file versions 13 and
            // above, so older files keep this value.
            TickUnit       = new Unit(enUnit.s, -6);
            Comment        = "";
            CheckSum       = -1;
        }

        /// <summary>
        /// Internal because only the reader needs this position: it is the start of the recording
        /// header chain.
        /// </summary>
        internal long FPosFirstRecordingHdr { get; set; }

        public string Magic { get; set; }
        public int FileVersion { get; set; }
        public string FileType { get; set; }
        public string MeaName { get; set; }
        public string MeaSN { get; set; }
        public string MeaLayout { get; set; }
        public DateTime Date { get; set; }
        public long DateTicks { get; set; }
        public string ProgramName { get; set; }
        public string ProgramVersion { get; set; }
        public Guid Guid { get; set; }
        /// <summary>
        /// Unit of the time stamps in the file (µs).
        /// </summary>
        public Unit TickUnit { get; set; }
        public string Comment { get; set; }
        public long CheckSum { get; set; }
    }
}
