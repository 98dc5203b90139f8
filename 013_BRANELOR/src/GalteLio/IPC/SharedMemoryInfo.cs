/*
 * Carries one slot's decoded values for event consumers, with a DeviceID that already holds a
 * PropertyDeviceConfig so SharedMemory.CopyTo can write into it.
 */
using Branelor.DeviceTools;
using System;

namespace GalteLio.IPC
{
    public class SharedMemoryInfo
    {
        public DeviceID DeviceInfoPartial { get; set; }

        public bool Enabled { get; set; }

        public bool InstanceIndexUsed { get; set; }

        public decimal SampleRate { get; set; }

        public bool IsDataAcquisitionStarted { get; set; }

        // ---------------------------------------------------------------------

        public SharedMemoryInfo()
        {
            DeviceInfoPartial = new DeviceID();
            DeviceInfoPartial.PropDeviceConfig = new PropertyDeviceConfig();

            // Enabled starts true and keeps that value until the shared table's value is copied
            // in.
            Enabled = true;

            IsDataAcquisitionStarted = false;
        }

        public string AsDebugString()
        {
            return String.Format("{0} {1} {2} {3}\n", InstanceIndexUsed, Enabled, 
                                       DeviceInfoPartial.DeviceName,
                                       DeviceInfoPartial.ProductName );
        }
    }
}
