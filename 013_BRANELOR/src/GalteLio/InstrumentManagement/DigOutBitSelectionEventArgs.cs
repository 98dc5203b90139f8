using System;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// The digital out bit selection of a stimulator changed, raised by IMea2100Stimulator.EvtDigOutBitSelection
    /// </summary>
    public class DigOutBitSelectionEventArgs : EventArgs
    {
    }
}
