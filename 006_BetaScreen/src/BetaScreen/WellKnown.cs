/*
 * Gathers string constants for the Beta-Screen, grouped into nested static classes for XML names,
 * exception messages and a registry key path. PropertyCompound writes A_VER as its version
 * attribute and throws with EX_BAD_IMPLEMENTATION when the element it reads has another name.
 */
namespace BetaScreen
{
    /// <summary>
    /// Well-known constants of the Beta-Screen: XML tags of the log and info sections, exception messages,
    /// registry keys.
    /// </summary>
    public static class WellKnown
    {
        /// <summary>
        /// XML attribute (A_) and element (E_) names.
        /// </summary>
        public static class Xml
        {
            /// <summary>
            /// Same text as the Version names declared for cycles, lab books, the experiment flow
            /// and offline files.
            /// </summary>
            public const string A_VER = "Version";
            /// <summary>
            /// A_ marks attribute names and E_ element names; the text matches the phase count tag
            /// of a cycle.
            /// </summary>
            public const string A_VERSION_COUNT = "Count";

            public const string E_INDEX = "Index";

            public const string E_APP_VERSION = "ApplicationVersion";
            public const string E_PLUGIN_VERSION = "PlugInVersion";
            public const string E_OS_VERSION = "OSVersion";

            public const string E_DEVICE_NAME = "DeviceName";
            public const string E_DEVICE_SERIAL = "DeviceSerial";
            public const string E_HEADSTAGE_SERIAL = "HeadstageSerial";
            public const string E_HW_VERSION = "HardwareVersion";
            public const string E_FW_VERSIONS = "FirmwareVersions";
            public const string E_USB_ROOT_HUB = "UsbRootHub";
            public const string E_USB_VENDOR = "UsbVendor";

            /// <summary>
            /// Same text as the cycle index tag of a cycle.
            /// </summary>
            public const string E_PHASE_CYCLE_INDEX = "CycleIndex";
            public const string E_PHASE_TYPE = "PhaseType";
            public const string E_PHASE_TIMESTAMP_FROM = "TimestampFrom";
            public const string E_PHASE_TIMESTAMP_TO = "TimestampTo";

            public const string E_MARKER_TITLE = "Title";
            public const string E_MARKER_NOTE = "Note";
        }

        /// <summary>
        /// Exception messages.
        /// </summary>
        public static class Exceptions
        {
            /// <summary>
            /// Text of the FieldAccessException thrown by PropertyCompound.Read when the element
            /// name does not match.
            /// </summary>
            public const string EX_BAD_IMPLEMENTATION = "Unexpected XML tag!";
            public const string EX_CRITICAL_IMPLEMENTATION = "Unexpected XML tag: the file cannot be read.";
        }

        /// <summary>
        /// Windows registry keys.
        /// </summary>
        public static class Window
        {
            /// <summary>
            /// Verbatim string, so the backslashes are literal; the path starts at the
            /// HKEY_LOCAL_MACHINE root.
            /// </summary>
            public const string WINDOWS_NT = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        }
    }
}
