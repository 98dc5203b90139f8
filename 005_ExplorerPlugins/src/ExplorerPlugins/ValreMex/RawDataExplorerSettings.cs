/*
 * The concrete explorer settings type. It starts with new display settings and serializes itself
 * to XML through YaxSerialization.
 */
namespace ExplorerPlugins.ValreMex
{
    using BranelorDisplayControls.ExplorerDisplay;
    using NorneMex.Utilities;

    public class RawDataExplorerSettings : ExplorerSettingsWithEvents
    {
        public ExplorerDataDisplaySettings ExplorerDataDisplaySettings { get; set; }

        public RawDataExplorerSettings()
        {
            this.ExplorerDataDisplaySettings = new ExplorerDataDisplaySettings();
        }

        /// <summary>
        /// Serializes the whole object, including the inherited properties that YAX does not
        /// exclude.
        /// </summary>
        public override string GetXmlString()
        {
            return YaxSerialization.ToXmlString(
                this);
        }
    }
}
