/*
 * Contract for a hardware acquisition source. It reports status changes with a microsecond time
 * stamp, consistent with GetTickInMicroSec. It takes SharedMemoryInfo arrays to initialize and to
 * react when another instance changes the sample rate, running state, W2100 headstage or audio
 * settings. It also exposes the BitInfo list that stimulators accept and takes the running state
 * of stimulators and the recorder.
 */
using GalteLio.IPC;
using GalteLio.Parameter;
using System;
using System.Collections.Generic;

namespace GalteLio.InstrumentManagement
{
    public interface IHardwareDataAcquisition
    {
        event Action<DaqStatusChangedEventArgs> EvtStatusChanged;

        void InitializeSharedMemoryInfos(SharedMemoryInfo[] sharedMemoryInfos);
        void HandleSampleRateChangeOnOtherInstances(SharedMemoryInfo[] sharedMemoryInfos);
        void HandleDataAcquisitionRunningChangeOnOtherInstances(SharedMemoryInfo[] sharedMemoryInfos);
        void HandleW2100HeadstageSelectedChangedOnOtherInstances(SharedMemoryInfo[] sharedMemoryInfos);
        void HandleW2100AudioSettingsChangedOnOtherInstances(SharedMemoryInfo[] sharedMemoryInfos);
        long GetTickInMicroSec();
        List<BitInfo> GetBitInfos();
        void SetIsStimulatorRunning(bool atLeastOneStimulatorIsRunning);
        void SetIsRecorderRunning(bool isRecorderRunning);
    }
}
