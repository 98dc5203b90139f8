/*
 * A buffered series that can hand out its buffered raw data packets of value type TD.
 */
using Branelor.DataStream;
using System;
using System.Collections.Generic;

namespace WelraTra.Plots.Series.Model
{
    public interface IBufferedDataPackageSeries<TD> : IBufferedSeries where TD : struct, IComparable
    {
        List<RawDataPacket<TD>> GetAllBufferedDataPackages();
    }
}
