using System;
using System.Linq;
using WpfTools.MVVM;
using System.Windows.Media;

namespace AnalyzerMain.AboutDialog
{
    /// <summary>
    /// View model associated with the DlgAbout dialog window.
    /// </summary>
    public class DlgAboutViewModel
    {
        #region Properties

        /// <summary>
        /// Application icon to show in the dialog.
        /// </summary>
        public ImageSource ApplicationIcon { get; set; }

        /// <summary>
        /// Full program name to show in the dialog title and header.
        /// </summary>
        public string AboutProgramName { get => $"About {ProgramName}"; }

        /// <summary>
        /// By default just the ProgramName. Includes the ProgramName and Edition, if the Edition
        /// is set.
        /// </summary>
        public string ProgramNameFull
        {
            get
            {
                // With no edition, only the name is shown. Otherwise the edition goes on a second
                // line in parentheses, e.g. "Analyzer" with edition "Pro" gives "Analyzer\n(Pro)".
                if (String.IsNullOrEmpty(Edition))
                    return ProgramName;
                else
                    return $"{ProgramName}\n({Edition})";
            }
        }

        /// <summary>
        /// The program name to show in the dialog.
        /// </summary>
        public string ProgramName { get; set; }

        /// <summary>
        /// The program edition to show in the dialog.
        /// </summary>
        public string Edition { get; set; }

        /// <summary>
        /// The program version to show in the dialog. Most likely this is the product version from
        /// the file resources Properties < Details window.
        /// </summary>
        public string ProgramVersion { get; set; }

        /// <summary>
        /// The processor architecture of the assembly modul to show. (Not the architecture of the
        /// operating system.)
        /// </summary>
        public string ProcessorArchitecture { get; set; }
        #endregion

    }
}
