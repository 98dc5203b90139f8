/*
 * Holds device data for up to maxInstanceCount slots in parallel arrays indexed by slot, plus one
 * identifier and a pending change action, and moves all of it to and from a memory-mapped view.
 * Text fields live in fixed 100-char buffers that the string properties encode and decode on every
 * access. MakeCopyFromGivenValues fills one slot from a DeviceID before Write publishes the whole
 * table. After Read, CopyTo turns a slot back into a DeviceID. NextFreeIndex and IsLastInstance
 * scan the used flags to find a free slot or to detect that exactly one slot is occupied.
 */
using Branelor.DeviceTools;
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Text;

namespace GalteLio.IPC
{
    public class SharedMemory
    {
        /// <summary>
        /// Setting copies the characters over the start of the fixed buffer, and a value longer
        /// than 100 chars throws; getting decodes the buffer through BytesToString, which can
        /// return a shortened value.
        /// </summary>
        public string Identifier { get => BytesToString(identifier); set => StringToChars(value, identifier); }

        /// <summary>
        /// One flag per slot; NextFreeIndex and IsLastInstance decide only from these, and within
        /// this class only Read sets individual flags.
        /// </summary>
        public bool[] InstanceIndexUsed { get; set; }

        #region DeviceID

        public ushort[] VendorIDs { get; set; }

        public ushort[] ProductIDs { get; set; }

        /// <summary>
        /// Length in chars of every text buffer, and also the address step that Read and Write take
        /// after each text field.
        /// </summary>
        private const int MaxStringLength = 100;

        /// <summary>
        /// Each get decodes every slot into a new array, so changing an element of the result does
        /// not reach the buffers; set needs at least maxInstanceCount entries, and a null entry
        /// throws.
        /// </summary>
        public string[] ProductNames { get { var names = new string[maxInstanceCount]; { for (int i = 0; i < maxInstanceCount; i++) { names[i] = BytesToString(productNames[i]);  }} return names; }
                                       set { for (int i = 0; i < maxInstanceCount; i++)
                                             { var v = value[i];
                                               StringToChars(v, productNames[i]); } }
        }

        /// <summary>
        /// Same scheme as ProductNames, applied to the serial number buffers.
        /// </summary>
        public string[] SerialNumbers { get { var names = new string[maxInstanceCount]; { for (int i = 0; i < maxInstanceCount; i++) { names[i] = BytesToString(serialNumbers[i]); } } return names; }
                                        set { for (int i = 0; i < maxInstanceCount; i++)
                                              { var v = value[i];
                                                StringToChars(v, serialNumbers[i]); } } }

        /// <summary>
        /// Same scheme again; CopyTo reads this to restore the adapter type of a slot.
        /// </summary>
        public string[] AdapterTypeStrings { get { var names = new string[maxInstanceCount]; { for (int i = 0; i < maxInstanceCount; i++) { names[i] = BytesToString(adapterTypeStrings[i]); } } return names; }
                                             set { for (int i = 0; i < maxInstanceCount; i++)
                                                   { var v = value[i];
                                                     StringToChars(v, adapterTypeStrings[i]); } }        }

        #endregion

        public int[] VirtualDevices { get; set; }

        public bool[] Enabled { get; set; }

        public decimal[] SampleRates { get; set; }

        public bool[] IsDataAcquisitionStarted { get; set; }

        /// <summary>
        /// Transferred after all slots as an int; the constructor sets it to NoActionRequired.
        /// </summary>
        public EnSharedMemoryChangedAction SharedMemoryChangedAction { get; set; }

        // ---------------------------------------------------------------------

        private readonly int maxInstanceCount;

        /// <summary>
        /// Fixed-size text buffers; Read and Write transfer these buffers, not the string
        /// properties.
        /// </summary>
        private char[] identifier;

        /// <summary>
        /// Jagged array with one 100-char buffer per slot, allocated once and refilled in place by
        /// every Read.
        /// </summary>
        private char[][] productNames;

        private char[][] serialNumbers;

        private char[][] adapterTypeStrings;

        // ---------------------------------------------------------------------

        public SharedMemory(int maxInstanceCount)
        {
            identifier = new char[MaxStringLength];

            productNames = new char[maxInstanceCount][];
            serialNumbers = new char[maxInstanceCount][];
            adapterTypeStrings = new char[maxInstanceCount][];

            // Every buffer is allocated at full size here, so Read and Write can use fixed counts
            // without checking lengths.
            for (int i = 0; i < maxInstanceCount; i++)
            {
                productNames[i] = new char[MaxStringLength];
                serialNumbers[i] = new char[MaxStringLength];
                adapterTypeStrings[i] = new char[MaxStringLength];
            }

            this.maxInstanceCount = maxInstanceCount;

            InstanceIndexUsed = new bool[maxInstanceCount];
            VendorIDs = new ushort[maxInstanceCount];
            ProductIDs = new ushort[maxInstanceCount];
            VirtualDevices = new int[maxInstanceCount];
            Enabled = new bool[maxInstanceCount];

            SampleRates = new decimal[maxInstanceCount];
            IsDataAcquisitionStarted = new bool[maxInstanceCount];

            SharedMemoryChangedAction = EnSharedMemoryChangedAction.NoActionRequired;
        }

        /// <summary>
        /// Kopiert den angegebenen String in das char-Array. Es wird nicht überprüft ob das 
        /// Array lang genug ist.
        /// </summary>
        private void StringToChars(string value, char[] array)
        {
            // Writes from index 0 onward only: chars past the end of value keep whatever the
            // buffer held before.
            value.ToCharArray().CopyTo(array, 0);
        }

        /// <summary>
        /// Encodes the whole buffer, NUL padding included, to UTF-8 and decodes only the first 50
        /// bytes. A 100-char buffer always yields at least 100 bytes, so that range is valid. A
        /// 60-letter ASCII name therefore comes back as its first 50 letters. Trim then removes NUL
        /// padding at both ends.
        /// </summary>
        private string BytesToString(char[] chars)
        {
            var bytes = Encoding.UTF8.GetBytes(chars);
            var result = Encoding.UTF8.GetString(bytes, 0, 50);
            return result.Trim('\0');
        }


        /// <summary>
        /// Fills slot instanceIndex from deviceID before the table is written; a null id leaves
        /// Identifier unchanged, and the slot's used flag, sample rate and acquisition state are
        /// not touched.
        /// </summary>
        public void MakeCopyFromGivenValues(string id, int instanceIndex, DeviceID deviceID, bool enabled)
        {
            if (id != null)
            {
                Identifier = id;
            }

            VendorIDs[instanceIndex] = deviceID.VendorID;
            ProductIDs[instanceIndex] = deviceID.ProductID;
            // Name and serial are copied over the existing buffer contents without clearing them
            // first; a null ProductName or SerialNumber throws.
            Array.Copy(deviceID.ProductName.ToCharArray(), productNames[instanceIndex], deviceID.ProductName.Length);
            Array.Copy(deviceID.SerialNumber.ToCharArray(), serialNumbers[instanceIndex], deviceID.SerialNumber.Length);

            if (deviceID.PropDeviceConfig != null)
            {
                // The adapter buffer is zeroed first, so a shorter adapter string leaves no
                // characters of the previous one behind.
                for (int i = 0; i < adapterTypeStrings[instanceIndex].Length; i++)
                    adapterTypeStrings[instanceIndex][i] = '\0';

                var adapterType = deviceID.PropDeviceConfig.GetAdapterTypeString();
                Array.Copy(adapterType.ToCharArray(), adapterTypeStrings[instanceIndex], adapterType.Length);

                // VirtualDevices changes only when a device config exists; otherwise the slot
                // keeps its previous value.
                VirtualDevices[instanceIndex] = deviceID.GetDeviceConfigVirtualDevice();
            }

            Enabled[instanceIndex] = enabled;
        }

        /// <summary>
        /// Reverse of MakeCopyFromGivenValues for one slot; deviceID.PropDeviceConfig must be
        /// non-null because it is dereferenced, and each property access decodes all slots just to
        /// pick one.
        /// </summary>
        public void CopyTo(int instanceIndex, DeviceID deviceID)
        {
            deviceID.VendorID = VendorIDs[instanceIndex];
            deviceID.ProductID = ProductIDs[instanceIndex];
            deviceID.SerialNumber = SerialNumbers[instanceIndex];
            deviceID.ProductName = ProductNames[instanceIndex];
            deviceID.PropDeviceConfig.SetAdapterTypeFromString(AdapterTypeStrings[instanceIndex]);
            deviceID.PropDeviceConfig.VirtualDevice = VirtualDevices[instanceIndex];
        }

        /// <summary>
        /// Reads the table from address 0 in exactly the order Write uses, so both methods must
        /// change together or fields land in the wrong slot. The steps per slot add up to 327, so
        /// with two slots the action is read at 100 + 2 × 327 = 754.
        /// </summary>
        public void Read(MemoryMappedViewAccessor accessor)
        {
            int address = 0;
            int read = accessor.ReadArray(address, identifier, 0, MaxStringLength);
            address += MaxStringLength;

            for (int i = 0; i < maxInstanceCount; i++)
            {
                InstanceIndexUsed[i] = accessor.ReadBoolean(address);
                address += 1;
                VendorIDs[i] = accessor.ReadUInt16(address);
                address += 2;
                ProductIDs[i] = accessor.ReadUInt16(address);
                address += 2;
                VirtualDevices[i] = accessor.ReadInt32(address);
                address += 4;
                read = accessor.ReadArray(address, productNames[i], 0, MaxStringLength);
                address += MaxStringLength;
                read = accessor.ReadArray(address, serialNumbers[i], 0, MaxStringLength);
                address += MaxStringLength;
                read = accessor.ReadArray(address, adapterTypeStrings[i], 0, MaxStringLength);
                address += MaxStringLength;
                Enabled[i] = accessor.ReadBoolean(address);
                address += 1;

                // The step of 16 matches the 16-byte size of System.Decimal.
                SampleRates[i] = accessor.ReadDecimal(address);
                address += 16;
                IsDataAcquisitionStarted[i] = accessor.ReadBoolean(address);
                address += 1;
            }

            // The int is cast straight to the enum, so a value outside its defined members is kept
            // as it is.
            SharedMemoryChangedAction = (EnSharedMemoryChangedAction)accessor.ReadInt32(address);
        }

        /// <summary>
        /// Writes the identifier, then each slot, then the change action, with the same order and
        /// steps as Read; the view must be large enough for maxInstanceCount slots.
        /// </summary>
        public void Write(MemoryMappedViewAccessor accessor)
        {
            int address = 0;
            accessor.WriteArray(address, identifier, 0, MaxStringLength);
            address += MaxStringLength;

            for (int i = 0; i < maxInstanceCount; i++)
            {
                accessor.Write(address, InstanceIndexUsed[i]);
                address += 1;
                accessor.Write(address, VendorIDs[i]);
                address += 2;
                accessor.Write(address, ProductIDs[i]);
                address += 2;
                accessor.Write(address, VirtualDevices[i]);
                address += 4;
                accessor.WriteArray(address, productNames[i], 0, MaxStringLength);
                address += MaxStringLength;
                accessor.WriteArray(address, serialNumbers[i], 0, MaxStringLength);
                address += MaxStringLength;
                accessor.WriteArray(address, adapterTypeStrings[i], 0, MaxStringLength);
                address += MaxStringLength;
                accessor.Write(address, Enabled[i]);
                address += 1;

                accessor.Write(address, SampleRates[i]);
                address += 16;
                accessor.Write(address, IsDataAcquisitionStarted[i]);
                address += 1;
            }

            accessor.Write(address, (int)SharedMemoryChangedAction);
        }
        /// <summary>
        /// Returns the next free index if any, maxInstanceCount otherwise.
        /// </summary>
        public int NextFreeIndex()
        {
            // With flags [true, false, true] the result is 1; with all three true the loop ends
            // and 3 is returned, which callers must treat as no free slot.
            for (int i = 0; i < maxInstanceCount; i++)
            {
                if (!InstanceIndexUsed[i])
                {
                    return i;
                }
            }

            return maxInstanceCount;
        }

        /// <summary>
        /// True only when exactly one flag is set; no used slots gives false, and so do two or
        /// more.
        /// </summary>
        public bool IsLastInstance()
        {
            int num = 0;
            for (int i = 0; i < maxInstanceCount; i++)
            {
                if (InstanceIndexUsed[i])
                    num++;
            }
            return num == 1;
        }
    }
}
