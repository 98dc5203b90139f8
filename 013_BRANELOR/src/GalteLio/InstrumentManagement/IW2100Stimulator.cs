/*
 * Contract for a W2100 stimulator. It takes W2100StgInfo lists, like those IDaqW2100Stimulator
 * returns, plus the Int64 acquisition tick, BitInfo list and stimulus path. Its status event
 * carries between zero and four headstage states, each with two channel running flags.
 */
using Branelor.DeviceTools;
using GalteLio.Parameter;
using System;
using System.Collections.Generic;

namespace GalteLio.InstrumentManagement
{
    public interface IW2100Stimulator
    {
        event Action<StgW2100StatusChangedEventArgs> EvtStatusChanged;

        /// <summary>
        /// Set the headstagte connection
        /// </summary>
        /// <param name="w2100StgInfos">Stimulus Device IDs</param>
        void SetW2100StgInfos(List<W2100StgInfo> w2100StgInfos);

        void StartUpAfterSleepMode();

        void SetDataAcquisitionTick(Int64 dataAcquisitionTick);

        void SetDigitalOutBitToStimulusID(List<BitInfo> bitInfos);

        void SetStimulusFilesPath(string pathToStimulusFiles);
    }
}
