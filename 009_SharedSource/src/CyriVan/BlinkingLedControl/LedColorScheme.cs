using System;
using System.Collections.Generic;

using System.Windows.Media;

namespace CyriVan.BlinkingLedControl
{
    /// <summary>
    /// The LED has a main color, a similar color that is lighter, and a similar color that is
    /// darker. These colors are defined in three lists. The three lists are indexed by SchemeIndex
    /// to get the appropriate color for the appropriate scheme (which corresponds to a specific LED).
    /// </summary>
    internal class LedColorScheme
    {
        /// <summary>
        /// The four lists run in parallel: entry i of each belongs to scheme i, so all four must
        /// stay the same length.
        /// </summary>
        private readonly int schemeIndex;
        private List<Color> baseColors;
        private List<Color> lightColors;
        private List<Color> colors20;
        private List<Color> colors70;

        /// <summary>
        /// Main color for this LED.
        /// </summary>
        public Color LedBaseColor { get { return baseColors[schemeIndex]; } }
        /// <summary>
        /// Ligher version of main color for this LED.
        /// </summary>
        public Color LedLightColor { get { return lightColors[schemeIndex]; } }
        /// <summary>
        /// Darker version of main color for this LED.
        /// </summary>
        public Color Led20Color { get { return colors20[schemeIndex]; } }
        /// <summary>
        /// Lighter version of main color for this LED.
        /// </summary>
        public Color Led70Color { get { return colors70[schemeIndex]; } }

        /// <summary>
        /// SchemeIndex may be any int, including negatives and values past the last scheme.
        /// </summary>
        public LedColorScheme(int SchemeIndex)
        {
            this.baseColors = new List<Color>();
            this.lightColors = new List<Color>();
            this.colors20 = new List<Color>();
            this.colors70 = new List<Color>();

            // Must run before the index is reduced, since the reduction divides by
            // baseColors.Count. The double modulo maps negatives into range as well, because C# %
            // keeps the dividend's sign. With 7 schemes, 9 becomes 2 and -1 becomes ((-1 % 7) + 7)
            // % 7 = 6.
            InitColors();

            // Make sure the SchemeIndex is valid for any GUI customization.
            // This ensures that any ColorSchemeIndex will lookup a valid color for this LED.
            this.schemeIndex = ((SchemeIndex % this.baseColors.Count) + this.baseColors.Count) % this.baseColors.Count;
        }

        /// <summary>
        /// Adds seven schemes. Each block adds one color to every list, so a new scheme needs an
        /// entry in all four lists, or a lookup will run past the end of the shorter list.
        /// </summary>
        private void InitColors()
        {
            baseColors.Add( Color.FromArgb(255,   0, 110, 178) );
            lightColors.Add(Color.FromArgb(255, 204, 235, 255) );
            colors20.Add(   Color.FromArgb(255,   0,  63, 102) );
            colors70.Add(   Color.FromArgb(255, 102, 196, 255) );

            baseColors.Add( Color.FromArgb(255,   0, 178,   0) );
            lightColors.Add(Color.FromArgb(255, 184, 229, 184) );
            colors20.Add(   Color.FromArgb(255,   0, 102,   0) );
            colors70.Add(   Color.FromArgb(255,  92, 229,  92) );

            baseColors.Add( Color.FromArgb(255, 255, 126,   0) );
            lightColors.Add(Color.FromArgb(255, 255, 229, 204) );
            colors20.Add(   Color.FromArgb(255, 102,  50,   0) );
            colors70.Add(   Color.FromArgb(255, 255, 177, 102) );

            baseColors.Add( Color.FromArgb(255, 204,   0,   0) );
            lightColors.Add(Color.FromArgb(255, 255, 204, 204) );
            colors20.Add(   Color.FromArgb(255, 102,   0,   0) );
            colors70.Add(   Color.FromArgb(255, 255, 102, 102) );

            baseColors.Add( Color.FromArgb(255,   0, 204, 204) );
            lightColors.Add(Color.FromArgb(255, 204, 255, 255) );
            colors20.Add(   Color.FromArgb(255,   0, 102, 102) );
            colors70.Add(   Color.FromArgb(255, 102, 255, 255) );

            baseColors.Add( Color.FromArgb(255, 204,   0, 122) );
            lightColors.Add(Color.FromArgb(255, 255, 204, 235) );
            colors20.Add(   Color.FromArgb(255, 102,   0,  61) );
            colors70.Add(   Color.FromArgb(255, 255, 102, 194) );

            baseColors.Add( Color.FromArgb(255, 204, 163,   0) );
            lightColors.Add(Color.FromArgb(255, 255, 245, 204) );
            colors20.Add(   Color.FromArgb(255, 102,  82,   0) );
            colors70.Add(   Color.FromArgb(255, 255, 224, 102) );
        }
    }
}
