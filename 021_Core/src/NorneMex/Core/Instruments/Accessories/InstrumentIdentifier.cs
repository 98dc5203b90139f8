using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using YAXLib;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Utilities;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// YAXLib writes this type as an element named "ID".
    /// </summary>
    [YAXSerializeAs("ID")]
    public class InstrumentIdentifier: IEquatable<InstrumentIdentifier>
    {
        /// <summary>
        /// Version number of the implementation
        /// </summary>
        [YAXAttributeForClass()]
        public int Version { get; private set; }

        /// <summary>
        /// PI internal — a name that identifies the instrument, does not have to be human-readable
        /// </summary>
        public string UniqueName { get; private set; }

        /// <summary>
        /// PI internal — a name to be shown in Rack, must be human-readable
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// GUID of this plugin, same throughout all implementations and versions
        /// </summary>
        public Guid Guid { get; private set; }

        /// <summary>
        /// Defines which category of the palette of a host application should be used for this instrument (e.g.
        /// electrodes, stimulus, digital input, analog input, recording, analysis, buffers, sources, special, etc.)
        /// </summary>
        public string PaletteCategory { get; private set; }

        /// <summary>
        /// If an instrument is only meant for a certain device, this is the device category where it was ment for (e.g. MEA, patch)
        /// This attribute can be null, but if it exits and it is not null or empty, MC_Rack will only allow it to be used
        /// on the device mentioned here
        /// </summary>
        public string DeviceCategory { get; private set; }

        /// <summary>
        /// For every instrument instance, the application needs to provide an integer that is unique within its category
        /// </summary>
        public int Instance { get; private set; }

        public int VersionMajor { get; private set; }

        public int VersionMinor { get; private set; }

        public int VersionPatchLevel { get; private set; }

        public string VersionBuild { get; private set; }

        /// <summary>
        /// Leaves everything at defaults. Copy() fills the properties afterwards.
        /// </summary>
        public InstrumentIdentifier()
        {
        }

        /// <summary>
        /// Sets only Instance, so Guid stays Guid.Empty and equality rests on Instance alone.
        /// </summary>
        public InstrumentIdentifier(int instance)
        {
            Instance = instance;
        }

        public InstrumentIdentifier(IBranelorExtensionMetadata metadata, int instance)
        {
            // Version is fixed at 1 for every identifier built from metadata.
            Version = 1; //Implementation = 1 (for future use)
            
            UniqueName = metadata.UniqueName;
            DisplayName = metadata.DisplayName;
            // Guid.Parse throws if the metadata string is null or not a valid GUID.
            Guid        = Guid.Parse(metadata.Guid);
            PaletteCategory = metadata.PaletteCategory;
            DeviceCategory = metadata.DeviceCategory;
            VersionMajor = metadata.VersionMajor;
            VersionMinor = metadata.VersionMinor;
            VersionPatchLevel = metadata.VersionPatchLevel;
            VersionBuild = metadata.VersionBuild;

            Instance    = instance;
        }

        /// <summary>
        /// Returns true if the input is equal to this instance of the ID. To be true the input must have the same GUID and instance number
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(InstrumentIdentifier other)
        {
            // Compares only Guid and Instance, so two identifiers with different names or versions
            // can still be equal.
            return other.Guid == Guid && other.Instance == Instance;
        }

        /// <summary>
        /// Returns true if the inputted instrument ID has the same GUID as this instance. Instance numbers are not considered
        /// in this calculation!
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool EqualsWithoutInstance(InstrumentIdentifier other)
        {
            // Every instance of the same plugin matches here.
            return other.Guid == Guid;
        }

        public string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }

        public string GetStandardVersionString()
        {
            if(string.IsNullOrEmpty(VersionBuild))
                return string.Format("{0}.{1}.{2}.{3}", VersionMajor, VersionMinor, VersionPatchLevel, 0);
            else
                return string.Format("{0}.{1}.{2}.{3}", VersionMajor, VersionMinor, VersionPatchLevel, VersionBuild);
        }

        public InstrumentIdentifier Copy()
        {
            // Builds a new identifier with the same property values. Guid and the ints are value
            // copies, and the strings are immutable.
            return new InstrumentIdentifier()
            {
                Version = this.Version,
                DeviceCategory = this.DeviceCategory,
                DisplayName = this.DisplayName,
                Guid = this.Guid,
                Instance = this.Instance,
                PaletteCategory = this.PaletteCategory,
                UniqueName = this.UniqueName,
                VersionBuild = this.VersionBuild,
                VersionMajor = this.VersionMajor,
                VersionMinor = this.VersionMinor,
                VersionPatchLevel = this.VersionPatchLevel
            };
        }

        public string GetLabel()
        {
            // For example, DisplayName "Filter" and Instance 3 give "Filter (3)".
            return DisplayName + " (" + Instance + ")";
        }

        public override int GetHashCode()
        {
            // Hashes Guid and Instance, the same fields Equals compares, so equal identifiers get
            // equal hash codes.
            var hashCode = -647407682;
            hashCode = hashCode * -1521134295 + EqualityComparer<Guid>.Default.GetHashCode(Guid);
            hashCode = hashCode * -1521134295 + Instance.GetHashCode();
            return hashCode;
        }
    }
}
