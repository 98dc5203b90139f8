/*
 * Event data that pairs an instrument with an optional list of video file names, which defaults to
 * null when not given.
 */
using NorneMex.Core.Instruments.Contracts;
using System;
using System.Collections.Generic;

namespace ExplorerPlugins.Common.ExplorerEvents
{
    public class ExplorerVideoFilenamesEventArgs : EventArgs
    {
        public ISolnenorSuiteInstrument Instrument { get; }

        /// <summary>
        /// True only when the list is non-null and holds at least one entry, so a null list and an
        /// empty list both read as false.
        /// </summary>
        public bool HasSynchronizedVideo
        {
            get{ return (SynchronizedVideoFiles != null) && (SynchronizedVideoFiles.Count>0);}
        }

        public List<string> SynchronizedVideoFiles { get; }

        public ExplorerVideoFilenamesEventArgs( ISolnenorSuiteInstrument instrument, List<string> synchronizedVideoFiles = null)
        {
            Instrument = instrument;
            SynchronizedVideoFiles = synchronizedVideoFiles;
        }
    }
}
