/*
 * Wraps a pair of extension metadata and an instrument as a bindable view model for one instrument
 * node. Descriptive values such as names, category, GUID and version come from the metadata in
 * Item1; ID, settings and UI come from the live instrument in Item2. Every property reads through
 * the stored tuple, which only the second constructor sets.
 */
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using System;
using System.Windows;
using System.Windows.Media;
using WpfTools.MVVM;
using static NorneMex.Core.ExtensionDefinitions.ExtensionEnumerations;

namespace CommonGui
{
    public class InstrumentNodeContentBase : ViewModelBase
    {
        protected readonly Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument> instrumentMetadata;

        public ISolnenorSuiteInstrument Instrument 
        {
            get { return instrumentMetadata.Item2; }
        }

        public InstrumentIdentifier InstrumentIdentifier
        {
            get { return Instrument.ID; }
        }

        public int Instance
        {
            get { return Instrument.ID.Instance; }
        }

        public string UniqueName
        {
            get { return instrumentMetadata.Item1.UniqueName; }
        }

        public string DisplayName
        {
            get { return instrumentMetadata.Item1.DisplayName; }
        }

        public string UserDefinedInstrumentName
        {
            get
            {
                // Falls back to the metadata display name when no user name is set, so a null or
                // empty UserDefinedName shows DisplayName instead.
                return !string.IsNullOrEmpty(Instrument.Settings.UserDefinedName) ? Instrument.Settings.UserDefinedName : instrumentMetadata.Item1.DisplayName;
            }

            set
            {
                Instrument.Settings.UserDefinedName = value;
                // The shortened name is derived from this one, so bindings to both are told to
                // refresh.
                OnChanged("UserDefinedInstrumentName");
                OnChanged("ShortenedUserDefinedInstrumentName");
            }
        }
        
        public string ShortenedUserDefinedInstrumentName
        {
            // Recomputed from UserDefinedInstrumentName on each read, so it includes the
            // display-name fallback.
            get { return CaldaNor.StringTools.TruncateWithEllipses(UserDefinedInstrumentName, 15); }
        }

        public string UserDefinedInstrumentNameToolTip
        {
            // Returns the raw setting without fallback. Its setter writes the same setting as
            // UserDefinedInstrumentName but notifies only this property.
            get { return Instrument.Settings.UserDefinedName; }

            set
            {
                Instrument.Settings.UserDefinedName = value;
                OnChanged("UserDefinedInstrumentNameToolTip");
            }
        }

        public string UserDefinedLabel { get; set; }

        public Guid Guid
        {
            // Parsed on every read. Guid.Parse throws FormatException if the metadata string is
            // not a valid GUID.
            get { return Guid.Parse(instrumentMetadata.Item1.Guid); }
        }

        public DeviceCategory DeviceCategory
        {
            get { return ParseDeviceCategoryString(instrumentMetadata.Item1.DeviceCategory); }
        }

        public PaletteCategory PaletteCategory
        {
            get { return ParsePaletteCategoryString(instrumentMetadata.Item1.PaletteCategory); }
        }

        public string PluginVersion
        {
            get { return $"{instrumentMetadata.Item1.VersionMajor}.{instrumentMetadata.Item1.VersionMinor}.{instrumentMetadata.Item1.VersionPatchLevel}.{instrumentMetadata.Item1.VersionBuild}"; }
        }

        public ImageSource InstrumentImage { get; set; }

        public FrameworkElement InstrumentUI
        {
            get { return Instrument.UI; }
        }

        public InstrumentNodeContentBase() { }
        public InstrumentNodeContentBase(Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument> instrumentMetadata) { this.instrumentMetadata = instrumentMetadata; }
    }
}
