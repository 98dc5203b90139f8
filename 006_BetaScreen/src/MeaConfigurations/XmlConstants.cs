namespace MeaConfigurations
{
    /// <summary>
    /// XML names of the temperature control settings (PropertyTemperatureControl), under the namespace its file imports.
    /// </summary>
    public static class XmlConstants
    {
        /// <summary>
        /// These strings are the names in the settings XML. Renaming one stops settings written
        /// earlier from being read back.
        /// </summary>
        public const string C_VersionStr = "Version";
        public const string C_XmlProfileSettingsID = "ProfileSettingsID";
        public const string C_XmlTargetTemperature = "TargetTemperature";
        public const string C_XmlHardwareWithIntegratedTemperatureControl = "HardwareWithIntegratedTemperatureControl";
        public const string C_XmlIsConnected = "IsConnected";
    }
}
