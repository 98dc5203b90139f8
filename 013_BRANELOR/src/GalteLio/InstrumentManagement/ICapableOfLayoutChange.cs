using Branelor.MeaConfigurations;
using System;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// Select Mea layout and array
    /// </summary>
    public interface ICapableOfLayoutChange
    {
        /// <summary>
        /// Layout events carry a DeviceID. Array events carry the ME2100 multi-instance flag and
        /// connector index instead.
        /// </summary>
        event Action<MeaLayoutChangedEventArgs> EvtMeaLayoutChanged;

        event Action<MeaArrayChangedEventArgs> EvtMeaArrayChanged;

        // ReSharper disable once TupleElementNamesAttribute ==> Method VisualizeByGuiByTupleElementNames needs this.!
        (MeaLayout layout, int arrayIndex) GetCurrentMeaLayout();
    }
}
