/*
 * Holds the display data for one symbol-palette entry: a palette handler fills the settable
 * properties after construction, while MetadataDeviceCategory and UniqueName read straight through
 * the metadata given to the constructor.
 */
using System;
using System.Windows;
using NorneMex.Core.ExtensionDefinitions;
using WpfTools.MVVM;

namespace CommonGui
{
	public abstract class PaletteItemContentBase : ViewModelBase
	{
        #region Protected Fields

        protected Uri imageUri;
        protected IBranelorExtensionMetadata instrumentMetadata;

        #endregion

        #region Public Properties unique to CommonGui

        public string NameWithDeviceID { get; set; }
        public Guid Guid { get; set; }
        public string InstrumentDisplayName { get; set; }
        public string Headstage { get; set; }
        /// <summary>
        /// Subclasses override this and SettingsIconVisibility; by default there is no headstage
        /// tooltip.
        /// </summary>
        public virtual string HeadstageToolTip => null;
        public string HeadstageType { get; set; }
        public string MeaIndex { get; set; }
        public string SerialNumber { get; set; }
        public string HeadstageSerialNumber { get; set; }
        /// <summary>
        /// Yields a tooltip only when an MEA index is set, so an entry without one shows none.
        /// </summary>
        public string MeaIndexToolTip => string.IsNullOrEmpty(MeaIndex) ? null : "MEA Slot";
        public string LabelTag { get; set; }
        public string ErrorText { get; set; }
        public bool HasError { get; set; }
        /// <summary>
        /// Hidden, not Collapsed, so the icon keeps its layout space unless a subclass overrides
        /// this.
        /// </summary>
        public virtual Visibility SettingsIconVisibility => Visibility.Hidden;
        /// <summary>
        /// Both metadata pass-throughs throw NullReferenceException on an instance built with the
        /// parameterless constructor, which leaves instrumentMetadata null.
        /// </summary>
        public string MetadataDeviceCategory => instrumentMetadata.DeviceCategory;
        public string UniqueName => instrumentMetadata.UniqueName;
        public ExtensionEnumerations.PaletteCategory PaletteCategory { get; set; }
        public ExtensionEnumerations.DeviceCategory DeviceCategory { get; set; }

        public Uri ImageUri
        {
            get => imageUri;
            set => imageUri = value;
        }


	#endregion
        public PaletteItemContentBase()
		{
			// Need parameterless constructor for XAML
		}

		public PaletteItemContentBase(IBranelorExtensionMetadata metadata)
		{
			this.instrumentMetadata = metadata;
		}
	}
}
