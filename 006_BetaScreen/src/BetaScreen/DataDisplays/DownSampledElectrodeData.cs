/*
 * Holds one electrode's ID together with four lists of (long, int) pairs, one per down-sampled
 * rate: 100 Hz, 10 Hz, 2 Hz and a custom rate. The constructor creates every list empty. The
 * getters hand out the list objects themselves rather than copies, so whatever a caller adds
 * through a property is kept here.
 */
using System.Collections.Generic;


namespace BetaScreen.DataDisplays
{
    public class DownSampledElectrodeData
    {
        private readonly int id;
        private readonly List<(long, int)> extrema100Hz;
        private readonly List<(long, int)> extrema10Hz;
        private readonly List<(long, int)> extrema2Hz;
        private readonly List<(long, int)> extremaCustomSampleRate;


        public int ID
        { get { return this.id; } }


        public List<(long, int)> Extrema100Hz
        { get { return this.extrema100Hz; } }


        public List<(long, int)> Extrema10Hz
        { get { return this.extrema10Hz; } }


        public List<(long, int)> Extrema2Hz
        { get { return this.extrema2Hz; } }


        public List<(long, int)> ExtremaCustomSampleRate
        { get { return this.extremaCustomSampleRate; } }


        public DownSampledElectrodeData(int id)
        {
            this.id = id;

            extrema100Hz = new List<(long, int)>();
            extrema10Hz = new List<(long, int)>();
            extrema2Hz = new List<(long, int)>();
            extremaCustomSampleRate = new List<(long, int)>();
        }
    }
}
