using System;
using Branelor.DataStream;

namespace Branelor.NeuroTools.BurstDetectorAlgorithm
{
    /// <summary>
    /// Detects the bursts of one channel from its spike time stamps with the max-interval method:
    /// a burst starts where an inter-spike interval is at most <see cref="MaxIntervalStart"/> and goes on while the
    /// intervals are at most <see cref="MaxIntervalEnd"/>; a burst that starts less than <see cref="MinIntervalBetween"/>
    /// after the end of the previous one is merged with it (with the single spikes between them); a burst is kept when it
    /// lasts at least <see cref="MinDuration"/> and has at least <see cref="MinSpikeCount"/> spikes.
    /// The spikes are fed packet by packet; <see cref="EvtBurstStart"/> is raised as soon as a burst is kept,
    /// <see cref="EvtBurstUpdate"/> when it grows and <see cref="EvtBurstEnd"/> when it can no longer grow.
    /// All times are in µs.
    /// </summary>
    public class BurstDetector
    {
        /// <summary>
        /// Bursts merged so far, kept or not yet; null if there is none
        /// </summary>
        private Burst candidate;

        /// <summary>
        /// True when <see cref="EvtBurstStart"/> was raised for the candidate
        /// </summary>
        private bool isCandidateKept;

        /// <summary>
        /// True while the next spike may still continue the candidate
        /// </summary>
        private bool isCandidateOpen;

        /// <summary>
        /// Last spike that belongs to no burst and may start the next one
        /// </summary>
        private long? lastSingleSpike;

        /// <summary>
        /// Number of spikes after the candidate that belong to no burst
        /// </summary>
        private int singleSpikesAfterCandidate;

        public int ID { get; }

        public long MaxIntervalStart { get; set; }
        public long MaxIntervalEnd { get; set; }
        public long MinIntervalBetween { get; set; }
        public long MinDuration { get; set; }
        public int MinSpikeCount { get; set; }

        public event EventHandler<BurstEventArgs> EvtBurstStart;
        public event EventHandler<BurstEventArgs> EvtBurstUpdate;
        public event EventHandler<BurstEventArgs> EvtBurstEnd;

        public BurstDetector(int channelID)
        {
            ID = channelID;
        }

        /// <summary>
        /// Adds the next spikes of the channel, in time order.
        /// </summary>
        public void AddTimestamps(TimeStamp[] timeStamps)
        {
            foreach (var timeStamp in timeStamps)
            {
                AddSpike(timeStamp.Timestamp);
            }
        }

        /// <summary>
        /// Tells the detector that no spike before the given time stamp will come, so bursts may end.
        /// </summary>
        public void SetCurrentTimestamp(long timestamp)
        {
            if (candidate == null)
            {
                return;
            }

            if (isCandidateOpen && timestamp - CandidateEnd > MaxIntervalEnd)
            {
                isCandidateOpen = false;
            }

            DecideCandidate(timestamp);
        }

        /// <summary>
        /// Ends the burst in progress: no more spikes will come.
        /// </summary>
        public void Flush()
        {
            FinishCandidate();
            lastSingleSpike = null;
            singleSpikesAfterCandidate = 0;
        }

        public void Reset()
        {
            candidate = null;
            isCandidateKept = false;
            isCandidateOpen = false;
            lastSingleSpike = null;
            singleSpikesAfterCandidate = 0;
        }

        private long CandidateEnd => candidate.Timestamp + candidate.Duration;

        private void AddSpike(long spike)
        {
            if (candidate != null && isCandidateOpen)
            {
                if (spike - CandidateEnd <= MaxIntervalEnd)
                {
                    candidate.SpikeCount++;
                    candidate.Duration = spike - candidate.Timestamp;
                    CheckCandidate();
                    return;
                }

                isCandidateOpen = false;
            }

            if (lastSingleSpike.HasValue && spike - lastSingleSpike.Value <= MaxIntervalStart)
            {
                // a burst starts at the last single spike
                if (candidate != null && lastSingleSpike.Value - CandidateEnd < MinIntervalBetween)
                {
                    candidate.SpikeCount += singleSpikesAfterCandidate + 1;
                    candidate.Duration = spike - candidate.Timestamp;
                }
                else
                {
                    FinishCandidate();
                    candidate = new Burst { Timestamp = lastSingleSpike.Value, Duration = spike - lastSingleSpike.Value, SpikeCount = 2 };
                }

                isCandidateOpen = true;
                lastSingleSpike = null;
                singleSpikesAfterCandidate = 0;
                CheckCandidate();
                return;
            }

            lastSingleSpike = spike;
            singleSpikesAfterCandidate++;
            if (candidate != null)
            {
                DecideCandidate(spike);
            }
        }

        /// <summary>
        /// Finishes the closed candidate when no burst can start early enough to be merged with it.
        /// </summary>
        private void DecideCandidate(long now)
        {
            if (isCandidateOpen)
            {
                return;
            }

            var earliestNextStart = lastSingleSpike.HasValue && now - lastSingleSpike.Value <= MaxIntervalStart ? lastSingleSpike.Value : now;
            if (earliestNextStart - CandidateEnd >= MinIntervalBetween)
            {
                FinishCandidate();
            }
        }

        private void CheckCandidate()
        {
            if (isCandidateKept)
            {
                EvtBurstUpdate?.Invoke(this, new BurstEventArgs(ID, candidate));
            }
            else if (candidate.SpikeCount >= MinSpikeCount && candidate.Duration >= MinDuration)
            {
                isCandidateKept = true;
                EvtBurstStart?.Invoke(this, new BurstEventArgs(ID, candidate));
            }
        }

        private void FinishCandidate()
        {
            if (candidate != null && isCandidateKept)
            {
                candidate.IsFinished = true;
                EvtBurstEnd?.Invoke(this, new BurstEventArgs(ID, candidate));
            }

            candidate = null;
            isCandidateKept = false;
            isCandidateOpen = false;
        }
    }
}
