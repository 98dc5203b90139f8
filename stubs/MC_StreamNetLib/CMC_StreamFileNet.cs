// Stand-in for the file class of MC_StreamNetLib, the vendor's Windows library that reads MC_Rack
// ".mcd" files (no registry serves it), written from this project's callers (LorrevexFileHandler in
// 015_SharedLibraries). The library is not here, so an .mcd file cannot be read: OpenFile reports
// that it cannot open the file, and a file that was not opened holds no streams and no data.

using System.IO;

namespace MC_StreamNetLib
{
    /// <summary>
    /// Result of <see cref="CMC_StreamFileNet.OpenFile"/>.
    /// </summary>
    public enum FileOpenResultNet
    {
        /// <summary>
        /// The file is open.
        /// </summary>
        FORNET_OK = 0,

        /// <summary>
        /// The file does not exist.
        /// </summary>
        FORNET_FILE_NOT_FOUND,

        /// <summary>
        /// The file exists, but MC_Rack files cannot be read here (the vendor library is missing).
        /// </summary>
        FORNET_NOT_SUPPORTED
    }

    /// <summary>
    /// Kind of the channels of an MEA of the layout.
    /// </summary>
    public enum MeaSubTypeNet
    {
        /// <summary>
        /// Electrode channels.
        /// </summary>
        MEA_LINEAR = 0,

        /// <summary>
        /// Auxiliary analog channels.
        /// </summary>
        MEA_AUXILIARY,

        /// <summary>
        /// Digital channels.
        /// </summary>
        MEA_DIGITAL
    }

    /// <summary>
    /// An MC_Rack data file (.mcd) with its streams.
    /// </summary>
    public class CMC_StreamFileNet
    {
        /// <summary>
        /// Opens the file; here it is never opened: the result tells whether the file is missing or cannot be read.
        /// </summary>
        public FileOpenResultNet OpenFile(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return FileOpenResultNet.FORNET_FILE_NOT_FOUND;
            }

            return FileOpenResultNet.FORNET_NOT_SUPPORTED;
        }

        /// <summary>
        /// Start time of the recording.
        /// </summary>
        public CMC_TimeStampNet GetStartTime()
        {
            return new CMC_TimeStampNet();
        }

        /// <summary>
        /// Stop time of the recording.
        /// </summary>
        public CMC_TimeStampNet GetStopTime()
        {
            return new CMC_TimeStampNet();
        }

        /// <summary>
        /// Channel layout of the recording.
        /// </summary>
        public CMC_LayoutNet GetLayout()
        {
            return new CMC_LayoutNet();
        }

        /// <summary>
        /// Kind of the layout source (plain, MEA, double MEA, defined).
        /// </summary>
        public int GetSourceType()
        {
            return 0;
        }

        /// <summary>
        /// Number of all channels of the recording.
        /// </summary>
        public short GetTotalChannels()
        {
            return 0;
        }

        /// <summary>
        /// Number of electrode channels of the recording.
        /// </summary>
        public short GetElectrodeChannels()
        {
            return 0;
        }

        /// <summary>
        /// Major part of the recording program's version (two 16 bit numbers).
        /// </summary>
        public int GetSoftwareVersionMajor()
        {
            return 0;
        }

        /// <summary>
        /// Minor part of the recording program's version (two 16 bit numbers).
        /// </summary>
        public int GetSoftwareVersionMinor()
        {
            return 0;
        }

        /// <summary>
        /// Name of the data source.
        /// </summary>
        public string GetDataSourceName()
        {
            return string.Empty;
        }

        /// <summary>
        /// Recording mode: 0 continuous, 1 triggered.
        /// </summary>
        public int GetRecordingMode()
        {
            return 0;
        }

        /// <summary>
        /// Number of sweeps.
        /// </summary>
        public int GetSweepCount()
        {
            return 0;
        }

        /// <summary>
        /// Number of streams of the file.
        /// </summary>
        public int GetStreamCount()
        {
            return 0;
        }

        /// <summary>
        /// Stream by index.
        /// </summary>
        public CMC_StreamNet GetStream(int index)
        {
            return new CMC_StreamNet();
        }

        /// <summary>
        /// Comment of the file.
        /// </summary>
        public string GetComment()
        {
            return string.Empty;
        }

        /// <summary>
        /// Version of the file header.
        /// </summary>
        public int GetHeaderVersion()
        {
            return 0;
        }
    }
}
