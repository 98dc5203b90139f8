/*
 * Holds the label, serial and integer-keyed electrodes of one recording unit, with reset and copy
 * helpers.
 */
namespace BetaScreen
{
    using System.Collections.Generic;

    using Branelor.MeaConfigurations;

    public partial class InfoHeadstage
    {
        public string Label { get; set; }

        public string Serial { get; set; }

        public Dictionary<int, MeaElectrode> Electrodes { get; }

        public InfoHeadstage()
        {
            this.Label = cDefaultElectrodeArrayLabel;
            this.Serial = cDefaultRecordingUnitSerial;
            this.Electrodes = new Dictionary<int, MeaElectrode>();
        }

        /// <summary>
        /// Clears to empty strings rather than to the defaults the constructor sets.
        /// </summary>
        public void Reset()
        {
            var defaultString = "";
            this.Label = defaultString;
            this.Serial = "";
            this.Electrodes.Clear();
        }

        public void DeepCopy(InfoHeadstage other)
        {
            var otherLabel = other.Label;

            this.Label = otherLabel;
            this.Serial = other.Serial;
            this.Electrodes.Clear();
            // Each electrode is rebuilt with the MeaElectrode constructor, so the two dictionaries
            // hold separate instances under the same keys.
            foreach (var de in other.Electrodes)
            {
                this.Electrodes.Add(de.Key, new MeaElectrode(de.Value));
            }
        }
    }
}
