/*
 * Takes the folder path that replay data files are read from.
 */
namespace GalteLio.InstrumentManagement
{
    public interface IReplayer
    {
        void SetDataPath(string pathToReplayerDataFiles);
    }
}
