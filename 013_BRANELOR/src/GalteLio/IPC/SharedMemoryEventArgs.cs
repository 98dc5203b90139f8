/*
 * Builds an event payload by opening an existing memory-mapped file by name, reading one snapshot
 * of the shared table through SharedMemory, and turning each slot into a SharedMemoryInfo.
 * AsDebugString renders the result as text.
 */
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using Branelor.DeviceTools;

namespace GalteLio.IPC
{
    public class SharedMemoryEventArgs
    {
        public int MaxInstanceCount { get; private set; }

        public SharedMemoryInfo[] SharedMemoryInfos { get; set; }

        public EnSharedMemoryChangedAction SharedMemoryChangedAction { get; set; }

        // ---------------------------------------------------------------------

        public SharedMemoryEventArgs(int maxInstanceCount, string mmFileName)
        {
            MaxInstanceCount = maxInstanceCount;
            // Each slot gets a fresh SharedMemoryInfo first, whose pre-created device config lets
            // SharedMemory.CopyTo set the adapter type and virtual device.
            SharedMemoryInfos = new SharedMemoryInfo[maxInstanceCount];

            for (int i = 0; i < maxInstanceCount; i++)
            {
                SharedMemoryInfo trialInfo = new SharedMemoryInfo();
                SharedMemoryInfos[i] = trialInfo;
            }
            var mmFile = MemoryMappedFile.OpenExisting(mmFileName);

            // maxInstanceCount must equal the value the writing process used, because it fixes the
            // slot layout that Read walks.
            var sharedMemory = new SharedMemory(maxInstanceCount);
            using (var accessor = mmFile.CreateViewAccessor())
            {
                sharedMemory.Read(accessor);
            }

            for (int i = 0; i < maxInstanceCount; i++)
            {
                // CopyTo moves only the device identity; the loop copies the other per-slot values
                // itself.
                sharedMemory.CopyTo(i, SharedMemoryInfos[i].DeviceInfoPartial);

                SharedMemoryInfos[i].Enabled = sharedMemory.Enabled[i];
                SharedMemoryInfos[i].InstanceIndexUsed = sharedMemory.InstanceIndexUsed[i];
                SharedMemoryInfos[i].SampleRate = sharedMemory.SampleRates[i];
                SharedMemoryInfos[i].IsDataAcquisitionStarted = sharedMemory.IsDataAcquisitionStarted[i];

            }

            SharedMemoryChangedAction = sharedMemory.SharedMemoryChangedAction;
        }

        public string AsDebugString()
        {
            string str = "# IUsed Enabled DeviceName Productname\n";

            // Slots are numbered from 1 in the output, and because each info line already ends
            // with a newline, another newline follows it.
            for (int j = 0; j < SharedMemoryInfos.Length; j++)
            {
                string s = this.SharedMemoryInfos[ j].AsDebugString();
                str += String.Format("{0} {1} \n", j + 1, s);
            }
            return str;
        }
    }
}
