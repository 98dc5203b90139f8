/*
 * Contract for replaying recorded data. It takes data paths and options, exposes re-recording
 * infos, the original device ID and file name, explores a data interval, and reports whether its
 * dispatcher or reader is null.
 */
using Branelor.DataInterface;
using Branelor.DeviceTools;
using System.Collections.Generic;

namespace GalteLio.InstrumentManagement
{
    public interface IOfflineExplorer
    {
        List<ReRecordingInfo> ReRecordingInfos { get; }

        void SetDataPath(OfflineEplorerDataPaths dataPaths, OfflineExplorerOptions options);
        DeviceID GetOriginalDeviceID();
        string GetOriginalFileName();

        void ExploreDataInterval();

        bool DispatcherIsNull();
        bool ReaderIsNull();
    }
}
