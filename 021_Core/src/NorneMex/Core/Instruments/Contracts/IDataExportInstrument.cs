namespace NorneMex.Core.Instruments.Contracts
{
    /// <summary>
    /// An instrument that writes export files; the host tells it where and under which base name.
    /// </summary>
    public interface IDataExportInstrument
    {
        /// <summary>
        /// Called by the host to say which folder the export files go into.
        /// </summary>
        void SetExportDataPath(string pathToExportFiles);

        void SetExportFileNameBase(string fileName);
    }
}
