/*
 * Contract for an MEA2100 stimulator that reports per-stimulus status and digital-out bit
 * selections. It takes the acquisition tick as Int64, the BitInfo list from GetBitInfos, and a
 * stimulus file path.
 */
using GalteLio.Parameter;
using System;
using System.Collections.Generic;

namespace GalteLio.InstrumentManagement
{
    public interface IMea2100Stimulator
    {
        void EnableUserInput(bool enable);

        event Action<DigOutBitSelectionEventArgs> EvtDigOutBitSelection;

        event Action<StgStatusChangedEventArgs> EvtStatusChanged;
        
        void SetDataAcquisitionTick(Int64 dataAcquisitionTick);

        void SetDigitalOutBitToStimulusID(List<BitInfo> bitInfos);

        void SetStimulusFilesPath(string pathToStimulusFiles);
    }
}
