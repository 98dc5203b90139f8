/*
 * One row of the experiment log table, built from a cycle and the compound dosed in it. The
 * constructor fills a 1-based cycle number, the dose text, the compound and notes. It also fills
 * the apply, wash-in and measurement durations as formatted by Nomenclature.GetTimeAsHhMmSs, using
 * "-" where a phase is missing. When the cycle and compound indices differ it returns at once, so
 * the row keeps its field defaults.
 */
using System.Windows;

using CaldaNor;

using WpfTools.MVVM;


namespace BetaScreen.Dialogs
{
    public class LogEntryViewModel : ViewModelBase
    {
        #region b. Fields
        private TextAlignment textAlignment;
        #endregion b. Fields


        #region c. Properties
        /// <summary>
        /// Plain settable value; changes raise no notification to bindings.
        /// </summary>
        public TextAlignment TextAlignment
        {
            get{ return textAlignment;  }
            set{ textAlignment = value; }
        }


        public int CycleNumber
        {
            get{ return cycle;  }
        }


        public string Dose
        {
            get{ return dose;  }
        }


        public string Compound
        {
            get{ return compound;  }
        }


        public string ApplyDuration
        {
            get{ return applyDuration;  }
        }

        public string WashInDuration
        {
            get{ return washInDuration;  }
        }


        public string MeasurementDuration
        {
            get{ return measurementDuration;  }
        }


        public string Notes
        {
            get{ return notes;  }
        }


        // Fields
        private readonly int cycle = -1;
        /// <summary>
        /// Readonly, so only these defaults or the constructor set them; a row made with the
        /// parameterless constructor or from mismatched indices shows cycle -1 and empty text.
        /// </summary>
        private readonly string dose = string.Empty;
        private readonly string compound = string.Empty;
        private readonly string applyDuration = string.Empty;
        private readonly string washInDuration = string.Empty;
        private readonly string measurementDuration = string.Empty;
        private readonly string notes = string.Empty;
        #endregion c. Fields


        public LogEntryViewModel()
        {
        }


        public LogEntryViewModel(InfoCycle infoCycle, PropertyCompound propertyCompound)
        {
            if (infoCycle.Index != propertyCompound.Index)
                return;

            this.cycle = infoCycle.Index + 1;
            this.dose = CaldaNor.Convert.Dose(propertyCompound.Dose);
            this.compound = propertyCompound.Compound;
            this.applyDuration = "-";
            if (infoCycle.Phases.ContainsKey(InfoPhase.enPhase.ApplyCompound))
            {
                // The duration is the phase's TimestampTo minus TimestampFrom, formatted whatever
                // its sign.
                this.applyDuration = Nomenclature.GetTimeAsHhMmSs(infoCycle.Phases[InfoPhase.enPhase.ApplyCompound].TimestampTo - infoCycle.Phases[InfoPhase.enPhase.ApplyCompound].TimestampFrom);
            }
            this.washInDuration = "-";
            if (infoCycle.Phases.ContainsKey(InfoPhase.enPhase.WashIn))
            {
                long washInTime = infoCycle.Phases[InfoPhase.enPhase.WashIn].TimestampTo - infoCycle.Phases[InfoPhase.enPhase.WashIn].TimestampFrom;
                // Unlike apply and measurement, a zero or negative wash-in length keeps "-", e.g.
                // a phase whose start and end timestamps are equal.
                if (washInTime > 0)
                    this.washInDuration = Nomenclature.GetTimeAsHhMmSs(washInTime);
            }
            this.measurementDuration = "-";
            if (infoCycle.Phases.ContainsKey(InfoPhase.enPhase.Measurement))
            {
                this.measurementDuration = Nomenclature.GetTimeAsHhMmSs(infoCycle.Phases[InfoPhase.enPhase.Measurement].TimestampTo - infoCycle.Phases[InfoPhase.enPhase.Measurement].TimestampFrom);
            }
            this.notes = propertyCompound.Notes;
        }
    }
}
