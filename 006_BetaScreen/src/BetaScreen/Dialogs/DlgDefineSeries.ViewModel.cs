/*
 * Backs the dialog that defines the remaining dosing series for a headstage. The series is copied
 * from the experiment settings into internalSeries and shown as editable comma-separated dose text
 * in SeriesAsString. Either of two commands can replace it with a default series. Validity is
 * recomputed from the text on every read by fully parsing it. The settings are written only when
 * OverwriteSettings is called, which parses the text again and stores the doses with the compound
 * name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using CaldaNor;

using WpfTools.MVVM;


namespace BetaScreen.Dialogs
{
    public class DlgDefineSeriesViewModel : ViewModelBase
    {
        #region b. Fields
        private SettingsExperiment settings;
        private string compound;
        /// <summary>
        /// Only turned into text; edits made in the dialog live in SeriesAsString, not here.
        /// </summary>
        private Dictionary<int, PropertyCompound> internalSeries;
        private string seriesAsString;
        private readonly string title;
        private readonly string explanatoryText;
        private ICommand cmdDefault1To3;
        private ICommand cmdDefault1To10;
        #endregion b. Fields


        #region c. Properties
        public string Title
        {
            get { return this.title; }
        }

        public string ExplanatoryText
        {
            get { return this.explanatoryText; }
        }

        public string Compound
        {
            get { return this.compound; }
            set
            {
                this.compound = value;
                OnChanged("Compound");
            }
        }


        public string SeriesAsString
        {
            get { return this.seriesAsString; }
            set
            {
                this.seriesAsString = value;
                // SeriesIsValid is computed from this text, so bindings on it must be told it may
                // have changed.
                OnChanged("SeriesIsValid");
                OnChanged("SeriesAsString");
            }
        }


        public bool SeriesIsValid
        {
            get { return MatchesExpectedPattern(SeriesAsString);  }
        }

        public ICommand CmdDefault1To3
        {
            get { return this.cmdDefault1To3;  }
            set { this.cmdDefault1To3 = value; }
        }


        public ICommand CmdDefault1To10
        {
            get { return this.cmdDefault1To10;  }
            set { this.cmdDefault1To10 = value; }
        }
        #endregion c. Properties


        #region d. Construction
        public DlgDefineSeriesViewModel() : this(new SettingsExperiment(-1), new InfoHeadstage())
        {
        }


        public DlgDefineSeriesViewModel(SettingsExperiment settingsExperiment, InfoHeadstage headstageInfo)
        {
            this.settings = settingsExperiment;
            this.internalSeries = new Dictionary<int, PropertyCompound>(this.settings.PredefinedSeries);

            this.title = "Hs" + headstageInfo.Label + " - Define dosing series";
            this.explanatoryText = "No more test substances will be applied to headstage " + headstageInfo.Label + " (SN:" + headstageInfo.Serial + ").";
            this.Compound = "";
            if (this.internalSeries.Count > 0)
                this.Compound = this.internalSeries.Values.First().Compound;

            SeriesAsString = SeriesToString(this.internalSeries);
            // Both commands can always execute.
            CmdDefault1To3 = new ActionCommand(a => this.ExecuteDefault1To3(a), b => this.CanExecuteDefault1To3(b));
            CmdDefault1To10 = new ActionCommand(a => this.ExecuteDefault1To10(a), b => this.CanExecuteDefault1To10(b));
        }
        #endregion d. Construction


        #region e. Methods
        private void ExecuteDefault1To3(object e)
        {
            // Replaces the shown series with the default from the settings; the compound name is
            // left as it is and nothing is stored until OverwriteSettings.
            this.internalSeries = this.settings.GetDefault1To3Series(null);
            SeriesAsString = SeriesToString(this.internalSeries);
        }

        
        private bool CanExecuteDefault1To3(object e)
        {
			return true;
        }


        private void ExecuteDefault1To10(object e)
        {
            this.internalSeries = this.settings.GetDefault1To10Series(null);
            SeriesAsString = SeriesToString(this.internalSeries);
        }


        private bool CanExecuteDefault1To10(object e)
        {
            return true;
        }


        /// <summary>
        /// Joins each dose as formatted by Convert.Dose with ", ", in the dictionary's enumeration
        /// order; an empty series gives an empty string.
        /// </summary>
        private string SeriesToString(IDictionary<int, PropertyCompound> series)
        {
            string result = "";
            foreach (var propertyCompound in series.Values)
            {
                if (result != "")
                    result += ", ";

                result += Convert.Dose(propertyCompound.Dose);
            }
            return result;
        }


        private  bool MatchesExpectedPattern(string seriesAsString)
        {
            return  TryParseDoses( seriesAsString,  out Dictionary<int, long> _);
        }


        /// <summary>
        /// Parses a string like "1nM, 10nM, 100nM, 10µM" and converts them to a dictionary where keys are the indices of the doses with the same numbers as the order of appearance.
        /// </summary>
        private  bool TryParseDoses(string text,  out Dictionary<int, long> series)
        {
            List<string> doseDefinitions = new List<string>();

            bool hasInvalidDoseString = false;
            var moles = new List<string>();
            // Commas and line breaks both separate entries; blank entries are dropped after
            // trimming, so a trailing comma or an empty line is ignored.
            foreach (string data in text.Split(','))
                moles.AddRange(data.Split('\n'));

            foreach (string  str in moles)
                if (str.Trim().Length>0)
                    doseDefinitions.Add(str.Trim());

            var result = new Dictionary<int, long>();
            foreach (string doseString in doseDefinitions)
            {
                string numberAsString = "";
                string unitAsString = "";

                bool valueDone = false;
                bool unitDone = false;
                // Scans each entry as digits, then letters, with whitespace allowed to end either
                // part: "10 µM" gives number "10" and unit "µM". Any other character, such as the
                // point in "1.5nM", or a digit or letter arriving after its part has ended, as in
                // "10nM 5", marks the entry invalid.
                foreach (char c in doseString.Trim().ToCharArray())
                    if (!valueDone  &&  char.IsDigit(c))
                        numberAsString += c.ToString();
                    else if (!unitDone  &&  char.IsLetter(c))
                    {
                        unitAsString += c.ToString();
                        valueDone = true;
                    }
                    else if (!unitDone  &&  char.IsWhiteSpace(c))
                    {
                        if (numberAsString.Length > 0)
                            valueDone = true;
                        if (unitAsString.Length > 0)
                            unitDone = true;
                    }
                    else
                    {
                        hasInvalidDoseString = true;
                        break;
                    }

                long dose;
                // The break above leaves only the character loop, so the flag is tested here.
                // Number and unit are rejoined with one space for Convert.TryConvertDose, and each
                // accepted dose is keyed by the count so far, starting at 0.
                if (!hasInvalidDoseString  &&  Convert.TryConvertDose(numberAsString + " " + unitAsString, out dose).IsOK())
                    result.Add(result.Count, dose);
                else
                {
                    hasInvalidDoseString = true;
                    break;
                }
            }

            // One bad entry rejects the whole text, and text with no entries is invalid too;
            // either way the caller gets an empty dictionary.
            if (hasInvalidDoseString  ||  result.Count <= 0)
            {
                series = new Dictionary<int, long>();
                return false;
            }

            series = result;
            return true;
        }


        public void OverwriteSettings()
        {
            Dictionary<int, long> dosingConcentrations;
            // Invalid text is silently ignored here and the settings stay as they were.
            if (!TryParseDoses(SeriesAsString,  out dosingConcentrations))
                 return;

            settings.SetPredefinedSeries(dosingConcentrations, Compound);
        }
        #endregion e. Methods
    }
}
