/*
 * Maps themes to and from display text; only the light and dark themes have their own strings.
 */
using System.Diagnostics;

namespace NorneMex.Core.Instruments.Accessories
{
    public class VisualAppearance
    {
        public enum Theme { Ligth, Dark, Unknown, Standard, RedLight, BlueLight };

        /// <summary>
        /// Text other than "Light" or "Dark" is traced and gives Unknown.
        /// </summary>
        public static Theme ParseThemeString(string themeString)
        {
            switch (themeString)
            {
                case "Light":
                    return Theme.Ligth;
                case "Dark":
                    return Theme.Dark;
                default:
                    Trace.TraceError("ParseThemeString: " + themeString);
                    return Theme.Unknown;
            }
        }

        /// <summary>
        /// Other members, such as Standard or RedLight, get a fallback text that the parser turns
        /// into Unknown.
        /// </summary>
        public static string GetDisplayStringForTheme(Theme visTheme)
        {
            switch (visTheme)
            {
                case Theme.Ligth:
                    return "Light";
                case Theme.Dark:
                    return "Dark";
                default:
                    return "Unknwon theme";
            }
        }
    }
}
