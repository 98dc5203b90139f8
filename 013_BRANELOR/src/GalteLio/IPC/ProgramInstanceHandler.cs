/*
 * Coordinates several running instances of the program on one machine through a named 10000-byte
 * memory-mapped file, a named startup mutex and one named auto-reset event per instance slot.
 * InitInstanceIndex must run first: under the mutex it claims a free slot in the shared record and
 * starts a background loop that waits on that slot's event. Each Notify method reads the shared
 * record, writes the caller's change together with a change action, and then signals the events of
 * all other slots. Their loops read the record again and raise the matching event, while
 * CloseDownInstance frees the slot and stops the loop.
 */
using System;
using System.Linq;
using System.IO.MemoryMappedFiles;
using System.Threading;
using System.Threading.Tasks;
using Branelor.DeviceTools;
using CaldaNor;

namespace GalteLio.IPC
{
    /// <summary>
    /// Helper for handling solnenor experimenter instances
    /// </summary>
    public class ProgramInstanceHandler
    {
        // Memory mapping file for shared memory, used to communicate between different program instances
        private const string MmFileName = "MCSuiteExperimenterMemoryMapping";

        // Named mutex that is used for synchronizing the start of different instances of the SolneNor Experimenter
        private const string StartupMutexName = "MCSuiteExperimenterStartupMutex";

        // Event that is used for notifying the di-devicetable from different program instances about device changes
        private const string DeviceEventWaitName = "MCSuiteExperimenterWait";

        /// <summary>
        /// Number of instance slots; it sizes the event array and each SharedMemory record, and it
        /// is the value that NextFreeIndex's result is compared with to detect that no slot is
        /// free.
        /// </summary>
        private readonly int maxInstanceCount;

        private readonly string productName;

        /// <summary>
        /// Set by InitInstanceIndex and used by every Notify method and by CloseDownInstance, so
        /// those must not be called before a successful init.
        /// </summary>
        private MemoryMappedFile mmf;
        /// <summary>
        /// One named event per slot, named DeviceEventWaitName plus the slot number, e.g. slot 2
        /// gives "MCSuiteExperimenterWait2"; because the names are machine-wide, every instance
        /// opens the same kernel events.
        /// </summary>
        private readonly EventWaitHandle[] deviceEventWaits;

        /// <summary>
        /// Slot claimed by this instance and read by the background loop; it stays -1 until
        /// InitInstanceIndex succeeds.
        /// </summary>
        private int instanceHandlerInstanceIndex;

        //for thread ending when application is closed 
        private volatile bool quit;


        /// <summary>
        /// Raised on the background task rather than the caller's thread, for both the DeviceAdd
        /// and DeviceRemove actions.
        /// </summary>
        public event Action<SharedMemoryEventArgs> EvtDeviceChanged;

        protected virtual void OnEvtDeviceChanged(SharedMemoryEventArgs obj)
        {
            // Copying the delegate before the null check means a handler removed between the check
            // and the call cannot cause a null reference.
            Action<SharedMemoryEventArgs> handler = EvtDeviceChanged;
            if (handler != null) handler(obj);
        }


        public event Action<SharedMemoryEventArgs> EvtSampleRateChanged;

        protected virtual void OnEvtSampleRateChanged(SharedMemoryEventArgs obj)
        {
            Action<SharedMemoryEventArgs> handler = EvtSampleRateChanged;
            if (handler != null) handler(obj);
        }


        public event Action<SharedMemoryEventArgs> EvtDataAcquisitionRunningChanged;

        protected virtual void OnEvtDataAcquisitionRunningChanged(SharedMemoryEventArgs obj)
        {
            Action<SharedMemoryEventArgs> handler = EvtDataAcquisitionRunningChanged;
            if (handler != null) handler(obj);
        }


        public event Action<SharedMemoryEventArgs> EvtW2100HeadstageSelectedChanged;

        protected virtual void OnEvtW2100HeadstageSelectedChanged(SharedMemoryEventArgs obj)
        {
            Action<SharedMemoryEventArgs> handler = EvtW2100HeadstageSelectedChanged;
            if (handler != null) handler(obj);
        }


        public event Action<SharedMemoryEventArgs> EvtW2100AudioSettingsChanged;

        protected virtual void OnEvtW2100AudioSettingsChanged(SharedMemoryEventArgs obj)
        {
            Action<SharedMemoryEventArgs> handler = EvtW2100AudioSettingsChanged;
            if (handler != null) handler(obj);
        }

        public ProgramInstanceHandler(int maxInstanceCount, string productName)
        {
            this.maxInstanceCount = maxInstanceCount;
            this.productName = productName;
            deviceEventWaits = new EventWaitHandle[maxInstanceCount];
            quit = false;
            instanceHandlerInstanceIndex = -1;
        }

        /// <summary>
        /// Initialization of the instance in order to get a memory mapped file for shared memory
        /// access.
        /// The shared memory holds information about tha different instances of the program.
        /// </summary>
        public ResultTuple InitInstanceIndex(out int instanceIndex)
        {
            // Starts as success and is replaced only when no slot is free; an exception from
            // CreateOrOpen returns early instead.
            var _ = ResultTuple.CreateOkTuple();

            try
            {
                // Set up shared memory
                mmf = MemoryMappedFile.CreateOrOpen(MmFileName, 10000L);
            } catch (Exception ex)
            {
                // The out parameter must be assigned on every path, so -1 marks that no slot was
                // claimed.
                instanceIndex = -1;
                return ResultTuple.CreateFailTuple(ex.Message);
            }


            // Use event instances for synchronizing device data
            for (int i = 0; i < maxInstanceCount; i++)
            {
                // Events start non-signalled; with AutoReset one WaitOne consumes one Set, so
                // several Sets before the loop wakes collapse into a single wake-up.
                this.deviceEventWaits[i] =
                    new EventWaitHandle(false, EventResetMode.AutoReset, DeviceEventWaitName + i);
            }

            // The mutex serialises the read-modify-write of slot usage, so two instances starting
            // at the same moment cannot claim the same slot.
            Mutex mutex = new Mutex(false, StartupMutexName);
            mutex.WaitOne();

            using (MemoryMappedViewAccessor mmAccess = mmf.CreateViewAccessor())
            {
                SharedMemory smNeu = new SharedMemory(maxInstanceCount);
                smNeu.Read(mmAccess);
                smNeu.Identifier = productName;

                // search for a free instance index
                instanceIndex = smNeu.NextFreeIndex();
                // NextFreeIndex returning maxInstanceCount means every slot is in use; e.g. with 4
                // slots all taken the result is 4 and startup fails.
                if (instanceIndex == maxInstanceCount)
                {
                    _ = ResultTuple.CreateFailTuple("Too many instances of SolneNor Experimenter open. Closing down.");
                    instanceIndex = -1;
                    
                }
                else
                {
                    smNeu.InstanceIndexUsed[instanceIndex] = true;
                    smNeu.Write(mmAccess);
                    instanceHandlerInstanceIndex = instanceIndex;
                    // Clears any signal left on this slot's event by an earlier holder, so the new
                    // loop does not wake for a stale change.
                    deviceEventWaits[instanceIndex].Reset();
                    // The loop runs as a task and blocks on this slot's event until quit is set.
                    Task.Factory.StartNew(SharedMemoryHandlingLoop);
                }
            }
            
            // Reached on both outcomes, because the fail path does not return early inside the
            // using block.
            mutex.ReleaseMutex();

            return _;
        }


        /// <summary>
        /// Passing -1, as after a failed init, only sets quit; shared memory is not touched.
        /// </summary>
        public void CloseDownInstance(int instanceIndex)
        {
            // last instance in shared memory?
            bool isLastInstance = false;
            if (instanceIndex != -1)
            {
                using (MemoryMappedViewAccessor mmAccess = mmf.CreateViewAccessor())
                {
                    SharedMemory smNeu = new SharedMemory(maxInstanceCount);
                    smNeu.Read(mmAccess);

                    // Checked before the slot is cleared, so the result still counts this
                    // instance.
                    isLastInstance = smNeu.IsLastInstance();

                    smNeu.InstanceIndexUsed[instanceIndex] = false;
                    // Reported to the other instances as a device removal, so their device lists
                    // can drop this instance's entry.
                    smNeu.SharedMemoryChangedAction = EnSharedMemoryChangedAction.DeviceRemove;
                    smNeu.Enabled[instanceIndex] = true;
                    smNeu.Write(mmAccess);

                    NotifyOtherInstances(instanceIndex);
                }
                
                quit = true;
                // quit is set before the event, so the woken loop sees it at its check after
                // WaitOne and exits without reading shared memory.
                deviceEventWaits[instanceIndex].Set();
            } else
                quit = true;

            // Only the last instance disposes the mapping; the others keep their handle open.
            if (isLastInstance)
            {
                // close memory mapping file if this is the last instance
                mmf.Dispose();
            }
        }


        /// <summary>
        /// Copies the given device and its enabled state into the caller's slot and labels the
        /// change as add or remove according to the enabled flag.
        /// </summary>
        public void NotifyDeviceEnabledChange(int instanceIndex, DeviceID deviceId, bool enabled)
        {
            using (MemoryMappedViewAccessor mmAccess = mmf.CreateViewAccessor())
            {
                SharedMemory smNeu = new SharedMemory(maxInstanceCount);
                smNeu.Read(mmAccess);

                smNeu.MakeCopyFromGivenValues(null, instanceIndex, deviceId, enabled);
                smNeu.SharedMemoryChangedAction =
                    enabled
                    ? EnSharedMemoryChangedAction.DeviceAdd
                    : EnSharedMemoryChangedAction.DeviceRemove;

                smNeu.Write(mmAccess);
            }

            // Other instances are signalled only after the record is written and the view
            // disposed, so their read sees the new values.
            NotifyOtherInstances(instanceIndex);
        }


        public void NotifySampleRateChanged(int instanceIndex, decimal newSampleRate)
        {
            using (MemoryMappedViewAccessor mmAccess = mmf.CreateViewAccessor())
            {
                SharedMemory smNeu = new SharedMemory(maxInstanceCount);
                smNeu.Read(mmAccess);

                // Only the caller's entry in the per-slot array changes; other slots keep the
                // values just read.
                smNeu.SampleRates[instanceIndex] = newSampleRate;
                smNeu.SharedMemoryChangedAction = EnSharedMemoryChangedAction.SampleRateChange;

                smNeu.Write(mmAccess);
            }

            NotifyOtherInstances(instanceIndex);
        }


        public void NotifyDataAcquisitionRunningChanged(int instanceIndex, bool running)
        {
            using (MemoryMappedViewAccessor mmAccess = mmf.CreateViewAccessor())
            {
                SharedMemory smNeu = new SharedMemory(maxInstanceCount);
                smNeu.Read(mmAccess);

                smNeu.IsDataAcquisitionStarted[instanceIndex] = running;
                smNeu.SharedMemoryChangedAction = EnSharedMemoryChangedAction.DataAcquisitionRunningChange;

                smNeu.Write(mmAccess);
            }

            NotifyOtherInstances(instanceIndex);
        }


        /// <summary>
        /// Carries no data of its own; each receiver decides by the device in its own slot whether
        /// to react.
        /// </summary>
        public void NotifyW2100HeadstageSelectedChanged(int instanceIndex)
        {
            using (MemoryMappedViewAccessor mmAccess = mmf.CreateViewAccessor())
            {
                SharedMemory smNeu = new SharedMemory(maxInstanceCount);
                smNeu.Read(mmAccess);

                smNeu.SharedMemoryChangedAction = EnSharedMemoryChangedAction.W2100HeadstageSelectedChange;

                smNeu.Write(mmAccess);
            }

            NotifyOtherInstances(instanceIndex);
        }


        public void NotifyW2100AudioSettingsChanged(int instanceIndex)
        {
            using (MemoryMappedViewAccessor mmAccess = mmf.CreateViewAccessor())
            {
                SharedMemory smNeu = new SharedMemory(maxInstanceCount);
                smNeu.Read(mmAccess);

                smNeu.SharedMemoryChangedAction = EnSharedMemoryChangedAction.W2100AudioSettingsChange;

                smNeu.Write(mmAccess);
            }

            NotifyOtherInstances(instanceIndex);
        }


        /// <summary>
        /// Builds a fresh snapshot of the shared record and passes it to the callback synchronously
        /// on the caller's thread.
        /// </summary>
        public void HandleActionOnSharedMem(Action<SharedMemoryEventArgs> mfFunc)
        {
            SharedMemoryEventArgs smea = new SharedMemoryEventArgs(maxInstanceCount, MmFileName);
            mfFunc(smea);
        }


        /// <summary>
        /// The caller's own event is skipped, so an instance is never woken by its own change.
        /// </summary>
        private void NotifyOtherInstances(int instanceIndex)
        {
            for (int i = 0; i < maxInstanceCount; i++)
            {
                if (i == instanceIndex)
                    continue;

                deviceEventWaits[i].Set();
            }
        }


        /// <summary>
        /// Each wake-up handles the one action that the shared record holds at the moment it is
        /// read.
        /// </summary>
        private void HandleDeviceChangeTask(int instanceIndex)
        {
            while (!quit)
            {
                deviceEventWaits[instanceIndex].WaitOne();
                // Checked again after waking, since CloseDownInstance sets the event only to
                // release this wait.
                if (quit)
                    break;

                SharedMemoryEventArgs smea =
                    new SharedMemoryEventArgs(maxInstanceCount, MmFileName);

                // Actions not listed in the switch raise nothing, and the loop goes back to
                // waiting.
                switch (smea.SharedMemoryChangedAction)
                {
                    case EnSharedMemoryChangedAction.DeviceAdd:
                    case EnSharedMemoryChangedAction.DeviceRemove:
                        OnEvtDeviceChanged(smea);
                        break;

                    case EnSharedMemoryChangedAction.SampleRateChange:
                        OnEvtSampleRateChanged(smea);
                        break;

                    case EnSharedMemoryChangedAction.DataAcquisitionRunningChange:
                        OnEvtDataAcquisitionRunningChanged(smea);
                        break;

                    case EnSharedMemoryChangedAction.W2100HeadstageSelectedChange:
                        // continue skips the event and returns straight to waiting when the device
                        // in this instance's own slot is not a W2100 device.
                        if (!smea.SharedMemoryInfos[instanceIndex].DeviceInfoPartial.IsW2100Device())
                            continue;
                        OnEvtW2100HeadstageSelectedChanged(smea);
                        break;

                    case EnSharedMemoryChangedAction.W2100AudioSettingsChange:
                        if (!smea.SharedMemoryInfos[instanceIndex].DeviceInfoPartial.IsW2100Device())
                            continue;
                        OnEvtW2100AudioSettingsChanged(smea);
                        break;
                }
            }
        }
        /// <summary>
        /// Returns a fresh snapshot on each call; nothing here writes changes to it back to shared
        /// memory.
        /// </summary>
        public SharedMemoryInfo[] GetSharedMemoryInfos()
        {
            SharedMemoryEventArgs smea = new SharedMemoryEventArgs(maxInstanceCount, MmFileName);
            return smea.SharedMemoryInfos;
        }

        /// <summary>
        /// Parameterless wrapper so the task can run the loop for the slot stored in
        /// instanceHandlerInstanceIndex.
        /// </summary>
        private void SharedMemoryHandlingLoop()
        {
            HandleDeviceChangeTask(instanceHandlerInstanceIndex);
        }
    }
}
