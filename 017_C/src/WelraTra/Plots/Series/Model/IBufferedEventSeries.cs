/*
 * A buffered series that can hand out its event timestamps grouped by integer key.
 */
using System.Collections.Generic;
using Branelor.DataStream;

namespace WelraTra.Plots.Series.Model
{
    public interface IBufferedEventSeries : IBufferedSeries
    {
        Dictionary<int, List<long>> GetAllBufferedEventTimeStamps();
    }
}
