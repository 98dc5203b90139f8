/*
 * Gives the current W2100 stimulator info list on request, and raises an event carrying a new
 * list.
 */
using Branelor.DeviceTools;
using System;
using System.Collections.Generic;

namespace GalteLio.InstrumentManagement
{
    public interface IDaqW2100Stimulator
    {
        event Action<W2100HeadstageChangedEventArgs> EvtW2100HeadstageChanged;

        List<W2100StgInfo> GetW2100StgInfos();
    }
}
