/*
 * An abstract instrument settings base that sets Version to 1 and adds data paths, a selected
 * array index and a file-dialog flag. YAX attributes decide which of these are written to XML.
 * FromXmlString reads XML into a RawDataExplorerSettings.
 */
namespace ExplorerPlugins.ValreMex
{
    using BranelorDisplayControls.ExplorerDisplay;
    using NorneMex.Core.Instruments.Accessories;
    using NorneMex.Utilities;
    using CaldaNor;
    using YAXLib;

    public abstract class ExplorerSettingsWithEvents : InstrumentSettings
    {
        protected ExplorerSettingsWithEvents()
        {
            this.Version = 1;
        }

        public string PathToConfigFiles { get; set; }

        public string PathToDataFiles { get; set; }

        /// <summary>
        /// This path and the three below it are excluded from YAX serialization, like the two in
        /// the region that follows.
        /// </summary>
        [YAXDontSerialize]
        public string PathToCampdenAbetFiles { get; set; }

        [YAXDontSerialize]
        public string PathToCampdenVideoFiles { get; set; }

        [YAXDontSerialize]
        public string PathToPanlabSmartEventFiles { get; set; }

        [YAXDontSerialize]
        public string PathToPanlabVideoFiles { get; set; }

        #region fields which will not be serialized

        [YAXDontSerialize]
        public string PathToUserConfig { get; set; }

        [YAXDontSerialize]
        public string PathToAnnotationFile { get; set; }

        #endregion

        /// <summary>
        /// The export code compares this index with each channel's array to choose which electrodes
        /// to write.
        /// </summary>
        public int SelectedArrayIndex { get; set; }

        /// <summary>
        /// If this element is missing from the XML, it is ignored and the property falls back to
        /// false.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool OpenFileWithFileDialog { get; set; }

        /// <summary>
        /// Always deserializes as RawDataExplorerSettings, whatever subclass calls it, and returns
        /// YaxSerialization's result tuple with the settings as an out value.
        /// </summary>
        public static ResultTuple FromXmlString(string xmlSettingsNodeString, out RawDataExplorerSettings settings)
        {
            return YaxSerialization.FromXmlString<RawDataExplorerSettings>(
                xmlSettingsNodeString,
                out settings);
        }
    }
}
