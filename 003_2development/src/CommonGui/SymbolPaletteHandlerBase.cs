/*
 * Builds and queries a Syncfusion diagram symbol palette of instruments. AddInstrumentsToPalette
 * walks the metadata groups and turns each entry into a SymbolPaletteItem whose Content and
 * DataContext is a subclass-made PaletteItemContentBase filled from the metadata. Subclasses also
 * supply the icon URI, with GetDefaultInstrumentImageUri as a fallback. Groups whose key ends in
 * "Recorder" share one recorderGroup, so they can be enabled together. Lookups scan every group
 * and match on the content's NameWithDeviceID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using NorneMex.Core.ExtensionDefinitions;
using Syncfusion.Windows.Diagram;
using System.Windows;
using System.Diagnostics;

namespace CommonGui
{
    public abstract class SymbolPaletteHandlerBase
    {
		private readonly string defaultInstrumentImagePath;
		private readonly string defaultInstrumentImagePathNotFound;
		private readonly string pluginPath;
		protected SymbolPaletteGroup recorderGroup;
		protected readonly DiagramControl diagramControl;
		/// <summary>
		/// Separates an instrument name from a name-conforming device ID string inside
		/// NameWithDeviceID.
		/// </summary>
		protected static string NameWithDeviceIDSeparator = "___";

		protected abstract PaletteItemContentBase CreateNewPaletteItemContent(IBranelorExtensionMetadata metaData);

		public abstract Uri GetInstrumentImageUri(IBranelorExtensionMetadata metaData);

		#region constructors

		public SymbolPaletteHandlerBase(DiagramControl diagramControl, string defaultInstrumentImagePath, string defaultInstrumentImagePathNotFound, string pluginPath)
		{
			this.diagramControl = diagramControl;
			this.defaultInstrumentImagePath = defaultInstrumentImagePath;
			this.defaultInstrumentImagePathNotFound = defaultInstrumentImagePathNotFound;
			this.pluginPath = pluginPath;
			recorderGroup = new SymbolPaletteGroup();
		}

		#endregion

		#region public methods

		/// <summary>
		/// Groups are visited in the dictionary's key order, and each non-recorder key gets a new
		/// visible group labelled with the key. recorderGroup collects entries from every recorder
		/// key, but this method does not add it to the palette.
		/// </summary>
		public void AddInstrumentsToPalette(SortedDictionary<string, List<IBranelorExtensionMetadata>> instrumentMetaDataGroups)
		{
			foreach (var group in instrumentMetaDataGroups)
			{
				SymbolPaletteGroup paletteGroup;

				// Add to the "Recorders" category Palette group?
				if (group.Key.EndsWith(@"Recorder"))
				{
					paletteGroup = recorderGroup;
				}
				else
				{
					paletteGroup = new SymbolPaletteGroup();
					diagramControl.SymbolPalette.SymbolGroups.Add(paletteGroup);
					paletteGroup.Label = group.Key;
					paletteGroup.PanelVisibility = Visibility.Visible;
				}

				// Add all instruments for this group (e.g. all MEAs)
				AddInstrumentGroupToPalette(paletteGroup,group.Value);
			}
		}

		public void EnableEntirePalette(bool enable)
		{
			diagramControl.SymbolPalette.IsEnabled = enable;
		}

		public void EnableRecorderPalette(bool enable)
		{
			recorderGroup.IsEnabled = enable;
		}

		public void EnableSingleInstrument(string uniqueName, bool enable)
		{
			var paletteItem = FindPaletteItem(uniqueName);
			if (paletteItem != null)
				paletteItem.IsEnabled = enable;
		}

		#endregion public methods

		private void AddInstrumentGroupToPalette(SymbolPaletteGroup paletteGroup, List<IBranelorExtensionMetadata> metaDataList)
		{
			foreach (var metaData in metaDataList)
			{
				var toBeAdded = CreateStandardPaletteItem(metaData);
				paletteGroup.Items.Add(toBeAdded);
			}
		}

		protected void AddSymbolPaletteGroup(SymbolPaletteGroup paletteGroup, string label)
		{
			// Sets the filter indexes to a two-element collection of zeros. Unlike
			// AddInstrumentsToPalette, this labels the group before adding it.
			SymbolPalette.SetFilterIndexes(paletteGroup, new Int32Collection(new int[2]));
			paletteGroup.Label = label;
			paletteGroup.PanelVisibility = Visibility.Visible;
            diagramControl.SymbolPalette.SymbolGroups.Add(paletteGroup);
        }

		protected SymbolPaletteItem CreateStandardPaletteItem(IBranelorExtensionMetadata metaData)
		{
			var newItem = new SymbolPaletteItem();

			try
			{
				// FrameworkElement.Name must be a valid XAML identifier, so an unusable UniqueName
				// throws ArgumentException, which is handled below.
				newItem.Name = metaData.UniqueName;
			}
			catch (ArgumentException)
			{
				Trace.TraceWarning(@"UniqueName not correct: " + metaData.UniqueName);
				// Just to have something
				newItem.Name = @"Instrument";
			}

			var contentData = CreateNewPaletteItemContent(metaData);
			InitializeData(metaData, contentData);

			// Enable is shown by CommonGui if instrument is configured, don't want it to be greyed while switching menus
			newItem.IsEnabled = true;
			// Content and DataContext point to the same object, and the Find methods cast it back
			// to PaletteItemContentBase.
			newItem.DataContext = contentData;
			newItem.Content = contentData;

			return newItem;
		}

		private void InitializeData(IBranelorExtensionMetadata process, PaletteItemContentBase symPaletteData)
		{
			symPaletteData.LabelTag = process.UniqueName;
			symPaletteData.PaletteCategory = ExtensionEnumerations.ParsePaletteCategoryString(process.PaletteCategory);
			symPaletteData.DeviceCategory = ExtensionEnumerations.ParseDeviceCategoryString(process.DeviceCategory);
			// A null or unparsable Guid string becomes Guid.Empty rather than failing.
			symPaletteData.Guid = Guid.TryParse(process.Guid, out var guid) ? guid : Guid.Empty;
			symPaletteData.InstrumentDisplayName = process.DisplayName;
			// NameWithDeviceID starts out equal to UniqueName, and the Find methods compare
			// against it.
			symPaletteData.NameWithDeviceID = process.UniqueName;
			symPaletteData.ImageUri = GetInstrumentImageUri(process);
        }

		protected Uri GetDefaultInstrumentImageUri(IBranelorExtensionMetadata metaData)
		{
			string defaultIconPath;
			// An empty icon path uses the default image. A plugin-relative path that isn't on disk
			// uses the not-found image.
			if (string.IsNullOrEmpty(metaData.IconImagePath))
			{
				defaultIconPath = defaultInstrumentImagePath;
			}
			else
			{
				defaultIconPath = Path.Combine(pluginPath, metaData.IconImagePath);
				if (!File.Exists(defaultIconPath))
				{
					// When debugging, dll file path is in another directory
					defaultIconPath = defaultInstrumentImagePathNotFound;
				}
			}

			// new Uri(string) needs an absolute path here; a relative one throws
			// UriFormatException.
			return new Uri(defaultIconPath);
		}

		public SymbolPaletteItem FindPaletteItem(string instrumentName)
		{
			SymbolPaletteItem foundPaletteItem = null;
			// Every item's Content must be a PaletteItemContentBase or the cast throws. There is
			// no early exit, so with duplicate names the last match is returned, and null when
			// none matches.
			foreach (SymbolPaletteGroup paletteGroup in diagramControl.SymbolPalette.Items)
			{
				foreach (SymbolPaletteItem paletteItem in paletteGroup.Items)
				{
					if (((PaletteItemContentBase)paletteItem.Content).NameWithDeviceID == instrumentName)
						foundPaletteItem = paletteItem;
				}
			}
			return foundPaletteItem;
		}

		public SymbolPaletteItem FindPaletteItemWithoutSelectedSerialNumberCheck(string instrumentName, Branelor.DeviceTools.DeviceID devID)
		{
			SymbolPaletteItem foundPaletteItem = null;
			foreach (SymbolPaletteGroup paletteGroup in diagramControl.SymbolPalette.Items)
			{
				foreach (SymbolPaletteItem paletteItem in paletteGroup.Items)
				{
					var content = (PaletteItemContentBase)paletteItem.Content;
					int index;

					// names of stimulators may include headstage names: ___Pipette___MA####/96
					// we need to strip it off to find a match
					if ((index = content.NameWithDeviceID.IndexOf(NameWithDeviceIDSeparator)) != -1)
					{
						var cmp = Branelor.DeviceTools.DeviceID.FromNameConformingString(content.NameWithDeviceID.Substring(index + NameWithDeviceIDSeparator.Length));

						// ignore the serial number of these items
						if (cmp.VendorID == devID.VendorID &&
							cmp.ProductID == devID.ProductID &&
							cmp.SerialNumber == devID.SerialNumber &&
							cmp.PropDeviceConfig.VirtualDevice == devID.PropDeviceConfig.VirtualDevice &&
							cmp.PropDeviceConfig.AdapterType == devID.PropDeviceConfig.AdapterType)
							foundPaletteItem = paletteItem;
					}
					else
					{						
						// Names without the separator fall back to exact string equality.
						if (content.NameWithDeviceID == instrumentName)
							foundPaletteItem = paletteItem;
					}
				}
			}
			return foundPaletteItem;
		}
	}
}
