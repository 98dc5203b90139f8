/*
 * Single-instance offline recorder built on RecorderBase. It sets up recorder settings, builds the
 * recorder view and keeps the name of the source file. SetOriginalFileName stores the name it is
 * given. That name is written later as a child element of the experiment XML.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using NorneMex.Core;
using NorneMex.Core.ExtensionDefinitions;
using CommonInstruments.CommonRecorder;

namespace MellaNo.SellaTro
{
    [BranelorExtensionMetadata(UniqueName = "OfflineRecorder", Description = "Record data of SolneNor Analyzer instruments",
        DisplayName = "Recorder", DeviceCategory = "None",
        PaletteCategory = "Recorder", 
        Guid = "3AA3DCFB-18D1-499C-9485-5940DF3EAA34", VersionMajor = 0, VersionMinor = 9, VersionPatchLevel = 11, 
        VersionBuild = "0", ReleaseTag = "Public", StatusTag = "Standard", Cardinality = "Single", BundleName = "MellaNo",
        Author = "Northwind Instruments", Copyright = "(c) 2015 Northwind Instruments. All rights reserved.",
        Url = "http://www.northwind-instruments.example", IconImagePath = "Resources/OfflineRecorderIcon.png", OperationMode = "Analyzer")]
    public class OfflineRecorder : RecorderBase 
    {
        /// <summary>
        /// Holds the string exactly as passed in, and no extension is removed. It stays empty until
        /// SetOriginalFileName runs.
        /// </summary>
        public string originalFileNameWithoutExtension;

        public OfflineRecorder() 
        {
            this.originalFileNameWithoutExtension = string.Empty;
            this.isOfflineInstrument = true;
            // Turns on the base recorder setting that subtracts the first timestamp in offline
            // mode.
            this.RecorderSettings.SubtractFirstTimeStamp = true;
        }

        protected override FrameworkElement LoadUI() 
        {
            BranelorRecorderUI recorderUI = new BranelorRecorderUI { DataContext = this.recorderViewModel };
            // Multiwell mode needs more than one array: a count of 1 gives false, and 2 gives
            // true.
            this.recorderViewModel.IsMultiwell = this.GetNumberOfMultiwellArrays() > 1;
            ((FrameworkElement)recorderUI.StreamInfoCtrl).DataContext = this.recorderViewModel.StreamInfoCtrlViewModel;

            return recorderUI;
        }

        public override void SetOriginalFileName(string originalFileName) 
        {
            // The value is stored without any change to the path or extension.
            this.originalFileNameWithoutExtension = originalFileName;
        }

        protected override void SetOriginalFileNameInExperimentElement(XElement experimentElement) 
        {
            // Only the file name is written, without its directory: "C:\data\run1" becomes "run1".
            // SetElementValue creates the OriginalFileName child or replaces its value.
            experimentElement.SetElementValue("OriginalFileName", Path.GetFileName(this.originalFileNameWithoutExtension));
        }
    }
}
