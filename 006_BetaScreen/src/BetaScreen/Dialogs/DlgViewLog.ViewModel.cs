/*
 * Backs the experiment-log dialog. It provides fixed header texts and a column-name list in the
 * same order as the row properties of LogEntryViewModel. It adds one row per logged cycle that has
 * a compound stored under the same key in TestSeries. The parameterless constructor leaves both
 * collections null.
 */
using System.Collections.ObjectModel;

using WpfTools.MVVM;


namespace BetaScreen.Dialogs
{
    public class DlgViewLogViewModel : ViewModelBase
    {
        #region a. Definitions
        /// <summary>
        /// Static, so the text is shared by every instance and needs no data context to read.
        /// </summary>
        public static string Title
        {
            get { return "Experiment log";  }
        }

        public static string HeaderCycle
        {
            get { return "Cycle";  }
        }

        public static string HeaderDose
        {
            get { return "Dose";  }
        }

        public static string HeaderCompound
        {
            get { return "Compound";  }
        }

        public static string HeaderApply
        {
            get { return "Apply duration";  }
        }

        public static string HeaderWashIn
        {
            get { return "Wash-in duration";  }
        }

        public static string HeaderMeasurement
        {
            get { return "Measurement duration";  }
        }

        public static string HeaderNotes
        {
            get { return "Notes";  }
        }
        #endregion a. Definitions


        #region b. Fields
        private readonly ObservableCollection<LogEntryViewModel> logEntries;
        private readonly ObservableCollection<string> columnNames;
        #endregion b. Fields


        #region c. Properties
        public ObservableCollection<LogEntryViewModel> LogEntries
        {
            get { return logEntries; }
        }


        public ObservableCollection<string> ColumnHeaders
        {
            get { return columnNames; }
        }
        #endregion c. Properties



        public DlgViewLogViewModel()
        {
        }


        public DlgViewLogViewModel(ExperimentLog log)
        {
            this.columnNames = new ObservableCollection<string>() { HeaderCycle, HeaderDose, HeaderCompound, HeaderApply, HeaderWashIn, HeaderMeasurement, HeaderNotes };
            this.logEntries = new ObservableCollection<LogEntryViewModel>();
            foreach (var keyValue in log.ExperimentCycles)
            {
                // Cycles without a compound under the same key get no row.
                if (!log.TestSeries.ContainsKey(keyValue.Key))
                    continue;

                // The row constructor also checks that both carry the same index; if not, the row
                // is still added but shows cycle -1 and empty fields.
                LogEntries.Add(  new LogEntryViewModel(keyValue.Value, log.TestSeries[keyValue.Key]));
            }
        }
    }
}
