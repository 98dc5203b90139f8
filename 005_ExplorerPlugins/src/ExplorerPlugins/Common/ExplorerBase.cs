using System;
using System.Collections.Generic;
using Branelor.DataInterface;
using Branelor.DeviceTools;
using Branelor.RawDataFileIO;
using ExplorerPlugins.Common.ExplorerEvents;
using GalteLio.InstrumentManagement;
using NorneMex.Core.Instruments.Contracts;

namespace ExplorerPlugins.Common
{
    /// <summary>
    /// Base of the data source explorers: holds the file reader, the dispatcher that streams the recording to the
    /// out-ports, the settings file of the recording and the interval to explore; raises the events the host
    /// connects to when a file is opened.
    /// </summary>
    public abstract class ExplorerBase : InstrumentBase, IOfflineExplorer
    {
        #region Member variables
        protected Reader reader;
        protected Dispatcher dispatcher;
        protected StreamSettingsPersistent streamSettingsPersistent;

        private double exploreBeginInSec;
        private double exploreIntervalInSec;
        #endregion Member variables

        #region Events
        public event Action<ExplorerFileOpenedEventArgs> EvtExplorerFileOpened;
        public event Action<ExplorerVideoFilenamesEventArgs> EvtSendVideoFilenames;
        public event Action<EventArgs> EvtReconnectInstrumentsToExplorer;
        public event Action<EventArgs> EvtDisconnectInstrumentsFromExplorer;
        #endregion Events

        #region Properties
        public List<ReRecordingInfo> ReRecordingInfos { get; protected set; }
        #endregion Properties

        #region Methods
        public abstract void SetDataPath(OfflineEplorerDataPaths dataPaths, OfflineExplorerOptions options);
        public abstract string GetOriginalFileName();
        public abstract bool DispatcherIsNull();
        public abstract bool ReaderIsNull();

        /// <summary>
        /// Device the recording was made with, as written in its settings file
        /// </summary>
        public DeviceID GetOriginalDeviceID()
        {
            // Returns null while no settings file has been loaded.
            return this.streamSettingsPersistent?.RecorderDataFileSettings.DeviceID;
        }

        /// <summary>
        /// Remembers the interval that <see cref="ExploreDataInterval"/> explores
        /// </summary>
        public void SetExploreInterval(double beginInSec, double intervalInSec)
        {
            this.exploreBeginInSec = beginInSec;
            this.exploreIntervalInSec = intervalInSec;
        }

        public void ExploreDataInterval()
        {
            // Stored seconds are converted to microseconds with truncation. A begin of 1.5 s and
            // an interval of 0.25 s become 1,500,000 and 250,000.
            this.ExploreInMuSec((long)(this.exploreBeginInSec * 1e6), (long)(this.exploreIntervalInSec * 1e6));
        }

        /// <summary>
        /// The second argument is a length, not an end time.
        /// </summary>
        protected abstract void ExploreInMuSec(long begin, long interval);

        public virtual void Explore(double xAxisMin, double xAxisMax)
        {
            // Converts the axis range to begin and length. An axis from 2 to 5 s gives begin
            // 2,000,000 and interval 3,000,000.
            this.ExploreInMuSec((long)(xAxisMin * 1e6), (long)((xAxisMax - xAxisMin) * 1e6));
        }

        protected void OnEvtExplorerFileOpened(ExplorerFileOpenedEventArgs args)
        {
            // Raising an event that has no subscribers does nothing.
            this.EvtExplorerFileOpened?.Invoke(args);
        }

        protected void OnEvtSendVideoFilenames(ExplorerVideoFilenamesEventArgs args)
        {
            this.EvtSendVideoFilenames?.Invoke(args);
        }

        protected void OnEvtReconnectInstrumentsToExplorer()
        {
            this.EvtReconnectInstrumentsToExplorer?.Invoke(EventArgs.Empty);
        }

        protected void OnEvtDisconnectInstrumentsFromExplorer()
        {
            this.EvtDisconnectInstrumentsFromExplorer?.Invoke(EventArgs.Empty);
        }
        #endregion Methods
    }
}
