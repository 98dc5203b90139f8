/*
 * Converts between recording timestamps and video time codes using the timestamps of the recorded
 * sync triggers. Time code 2k+1 stands for sync k and 2k+2 for the gap between syncs k and k+1. A
 * timestamp within a quarter interval of a sync takes that sync's odd code; anywhere else in the
 * interval it takes the even gap code. ExperimentDuration must be set to a positive value, and at
 * least two sync timestamps in ascending order must be given, before a timestamp inside the sync
 * range is looked up.
 */
using CaldaNor;
using System;
using System.Diagnostics;

namespace ExplorerPlugins.Common.VideoSyncToTimeMapper
{
    // Video frames can't be matched to exact time points in the recording, but to intervals between recorded LALO sync triggers. 
    public class VideoSyncToTimeMapper
    {
        /// <summary>
        /// Holds the caller's array by reference, not a copy.
        /// </summary>
        long[] syncTimeStamps;  
        long experimentDuration;
        
        public long ExperimentDuration
        {
            get
            {
                return experimentDuration;
            }
            set
            {
                experimentDuration = value;
            }
        }

        public long LastSyncTimeStamp
        {
            get
            {
                if (syncTimeStamps == null)
                {
                    // -1 when no signal has been set or it is empty.
                    return -1;
                }
                if (syncTimeStamps.Length == 0)
                {
                    return -1;
                }
                return syncTimeStamps[syncTimeStamps.Length - 1];
            }
        }

        public int SyncEventCount
        {
            get
            {
                if(syncTimeStamps == null)
                {
                    // -1 means no signal was set, which differs from 0 for an empty one.
                    return -1;
                }
                else
                {
                    return syncTimeStamps.Length;
                }                
            }
        }

        public VideoSyncToTimeMapper()
        {
            experimentDuration = -1;                                    
        }

        public void SetSyncSignal(long[] syncSignal)
        {
            syncTimeStamps = syncSignal;
        }        

        /// <summary>
        /// Walks step by step from the initial guess, down while the query is earlier than the
        /// current sync and up while the next sync is not later than it. This brackets the query in
        /// [ts[left], ts[left+1]). With syncs 0, 1000, 2000 and a query of 1100, left is 1 and the
        /// quarter is 250, so 1100 gives 3, 1500 gives 4 and 1800 gives 5.
        /// </summary>
        int BinarySearch(long query, int initialGuess)
        {
            bool tsLocationFound = false;
            int index = initialGuess;
            int left = index;

            while (!tsLocationFound)
            {
                long requestedTS = query;
                left = index;

                while (requestedTS < syncTimeStamps[left])
                {
                    if (left > 0)
                    {
                        left--;
                        continue;
                    }
                    tsLocationFound = true;
                    break;
                }
                if (tsLocationFound) continue;
                while (true)
                {
                    if (syncTimeStamps[left + 1] <= requestedTS)
                    {
                        if (left < (syncTimeStamps.Length - 1))
                        {
                            left++;
                            continue;
                        }
                        tsLocationFound = true;
                        break;
                    }
                    tsLocationFound = true;
                    break;
                }
            }

            long diff = (syncTimeStamps[left + 1] - syncTimeStamps[left]) / 4;
            var r = 2 * (left);

            if (query < (syncTimeStamps[left] + diff)) { return r + 1; }
            else if (query < (syncTimeStamps[left + 1] - diff)) { return r + 2; }
            else return r + 3;

        }

        public int GetNearestTCForTimeStampInMicroSec(long ts)
        {
            long tmpAmount = ts;
            long below = 0;
                                                
            // Negative timestamps return -1.
            if(tmpAmount < below)
            {
                return -1;
            }

            if(syncTimeStamps == null || syncTimeStamps.Length == 0)
            {
                string notFoundExplanation = "Campden Video: Sync timestamps not found";
                Trace.TraceWarning(notFoundExplanation);
                return -1;
            }

            if (ts < syncTimeStamps[0])
            {
                // Any time before the first sync maps to code 1, the first sync.
                return 1;
            }

            int currentMiddle;
            // At or after the last sync, the quarter of the final interval decides. With syncs
            // ending at 1000 and 2000, 2100 gives 5 and 2300 gives 6.
            if(syncTimeStamps[syncTimeStamps.Length - 1] <= ts )
            {                
                var lastT = syncTimeStamps.Length - 1;
                var diff =  (syncTimeStamps[lastT] - syncTimeStamps[lastT - 1])/4;
                var rg = 2 * (lastT);
                if (ts < (syncTimeStamps[lastT] + diff))            
                {
                    return rg + 1;
                }
                else            
                {
                    return rg + 2;
                }                
            }
            // Starts the search at the sync index in proportion to the elapsed share of the
            // experiment. For example, 100 syncs over 10,000,000 at 2,500,000 gives 25; a guess
            // past the end is pulled back to Length - 2.
            currentMiddle = (int)Math.Round((double)syncTimeStamps.Length / (double)ExperimentDuration * ts, MidpointRounding.AwayFromZero);

            if (syncTimeStamps.Length <= currentMiddle)
            {
                currentMiddle = syncTimeStamps.Length - 2;                
            }
            
            int result =  BinarySearch(ts, currentMiddle);
            return result;
        }

        public long GetTimeStampForTCinMicroSecs(int timeCode)
        {
            // Codes 2k+1 and 2k map to sync k. With syncs 0, 1000, 2000, code 3 gives 1000, and
            // codes 4 and 5 give 2000.
            int timeStampID = (int)Math.Floor(timeCode / 2.0);            

            if (timeStampID < 0)
            {
                // Negative codes, which floor to a negative index, and a missing signal both give
                // 0.
                return 0;
            }

            if(syncTimeStamps == null || syncTimeStamps.Length == 0)
            {
                return 0;
            }            

            // Indexes past the end are clamped to the last sync time.
            if (syncTimeStamps.Length - 1 <= timeStampID)
            {
                return syncTimeStamps[syncTimeStamps.Length - 1];
            }

            return syncTimeStamps[timeStampID];
        }
    }
}
