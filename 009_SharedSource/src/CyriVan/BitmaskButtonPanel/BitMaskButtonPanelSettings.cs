/*
 * Builds the list of BitMaskButtonSettings, one per bit index in ascending order, and joins their
 * debug strings. The parameterless constructor leaves BitMaskSettings null, so DebugString throws
 * until the list is assigned.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace CyriVan.BitmaskButtonPanel
{
    public class BitMaskButtonPanelSettings
    {
        public List<BitMaskButtonSettings> BitMaskSettings { get; set; }

        public BitMaskButtonPanelSettings()
        {

        }

        public BitMaskButtonPanelSettings(int numBits)
        {
            this.BitMaskSettings = new List<BitMaskButtonSettings>();

            for (int i = 0; i < numBits; i++)
            {
                // Each default entry uses the index as its label, an empty string with a black
                // brush as the second label, and is enabled.
                BitMaskButtonSettings currBitMaskButtonSettings = new BitMaskButtonSettings(GetButtonWidth(), i, i.ToString(), new Tuple<string, SolidColorBrush>(string.Empty, Brushes.Black), true);
                this.BitMaskSettings.Add(currBitMaskButtonSettings);
            }
        }

        public BitMaskButtonPanelSettings(int numBits, List<string> labels, List<Tuple<string, SolidColorBrush>> labels2, List<bool> isEnabled)
        {
            this.BitMaskSettings = new List<BitMaskButtonSettings>();

            for (int i = 0; i < numBits; i++)
            {
                // labels, labels2 and isEnabled must each hold at least numBits entries, or the
                // List indexer throws ArgumentOutOfRangeException.
                BitMaskButtonSettings currBitMaskButtonSettings = new BitMaskButtonSettings(GetButtonWidth(), i, labels[i], labels2[i], isEnabled[i]);
                this.BitMaskSettings.Add(currBitMaskButtonSettings);
            }
        }

        public string DebugString()
        {
            // With two buttons the result is "BitMask\n", then the first string, two spaces, the
            // second string and two trailing spaces.
            string descriptor = "BitMask\n";
            foreach (BitMaskButtonSettings bitMaskButtonSettings in this.BitMaskSettings)
            {
                descriptor += bitMaskButtonSettings.DebugString();
                descriptor += "  ";
            }

            return descriptor;
        }

        private int GetButtonWidth()
        {
            return 3;
        }
    }
}
