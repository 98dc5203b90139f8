using CaldaNor;
using BranelorDisplayControls.SweepExplorerDisplay;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Utilities;
using System;
using YAXLib;

namespace ExplorerPlugins.SyreNor
{
    /// <summary>
    /// Holds all settings that are needed to be saved between an explorer restart
    /// </summary>
    public class SweepExplorerSettings : InstrumentSettings
    {
        /// <summary>
        /// The path to the configuration files
        /// </summary>
        public string PathToConfigFiles { get; set; }

        /// <summary>
        /// The path to the data files
        /// </summary>
        public string PathToDataFiles { get; set; }

        /// <summary>
        /// The path to the campden abet files
        /// </summary>
        [YAXDontSerialize]
        public string PathToCampdenAbetFiles { get; set; }

        /// <summary>
        /// The path to the campden video files
        /// </summary>
        [YAXDontSerialize]
        public string PathToCampdenVideoFiles { get; set; }

        /// <summary>
        /// The path to the user config file.
        /// </summary>
        [YAXDontSerialize]
        public string PathToUserConfig { get; set; }

        /// <summary>
        /// The path to the annotation file, required for CampdenMode.
        /// </summary>
        [YAXDontSerialize]
        public string PathToAnnotationFile { get; set; }

        /// <summary>
        /// The flag if the start is done because of a double click on settings file, or by the start button.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool OpenFileWithFileDialog { get; set; }

        /// <summary>
        /// The display settings that are required to restore the axes and limits.
        /// </summary>
        public SweepExplorerDisplaySettings SweepExplorerDisplaySettings { get; set; }

        /// <summary>
        /// Gets or sets the index of the array form the MEA layout that was clicked last.
        /// </summary>
        public int SelectedArrayIndex { get; set; }


        /// <summary>
        /// Default Constructor
        /// </summary>
        public SweepExplorerSettings() : base()
        {
            // New settings are stamped as version 1. YAXLib also builds instances through this
            // parameterless constructor when reading XML.
            Version = 1;
            // Created up front so the display settings are never null on a fresh instance, even
            // before any axes or limits have been saved.
            SweepExplorerDisplaySettings = new SweepExplorerDisplaySettings();
        }

        /// <summary>
        /// Initializes the sweep explorer settings from the xml string
        /// </summary>
        /// <param name="xmlSettingsNodeString">the xml string</param>
        /// <param name="settings">the initialized instance</param>
        /// <returns>a resulttuple containing information whether an exception was thrown during the initialization or not</returns>
        public static ResultTuple FromXmlString(string xmlSettingsNodeString, out SweepExplorerSettings settings)
        {
            // Under this policy, warnings and errors are both raised rather than skipped.
            // OpenFileWithFileDialog is the exception: its attribute lets a missing element fall
            // back to false.
            return YaxSerialization.FromXmlString(xmlSettingsNodeString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }

        /// <summary>
        /// Converts the settings to an xml string
        /// </summary>
        /// <returns>the xml string representing this instance</returns>
        public override string GetXmlString()
        {
            // Properties marked YAXDontSerialize, such as the Campden paths, the user config path
            // and the annotation path, are left out of this string. They must be set again after
            // loading.
            return YaxSerialization.ToXmlString(this);
        }
    }
}
