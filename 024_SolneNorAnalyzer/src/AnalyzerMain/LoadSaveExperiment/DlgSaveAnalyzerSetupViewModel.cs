using System.Linq;
using WpfTools.MVVM;
using CaldaNor;

namespace AnalyzerMain.LoadSaveExperiment
{
    /// <summary>
    /// A view model to use with DlgSaveAnalyzerSetup dialog. Is also use with classes like LoadSaveFunctions to
    /// manage the dialog from a coding view.
    /// </summary>
    public class DlgSaveAnalyzerSetupViewModel : ViewModelBase
    {
        /// <summary>
        /// Device setup file extension.
        /// </summary>
        public string SetupFileExtension { get; set; }

        /// <summary>
        /// Experiments setup directory to store the list of experiment names on.
        /// </summary>
        public string ExpSetupDirectory { get; set; }

        /// <summary>
        /// Shortened path to the experiments setup directory. This property is set by the ExpSetupDirectory
        /// property. Any modification to the path in ExpSetupDirectory updates this property.
        /// </summary>
        public string ShortenedPathToExpSetup { get => StringTools.ShortenPathname(ExpSetupDirectory, 60); }

        /// <summary>
        /// The new experiment set name.
        /// </summary>
        public string BaseFileName { get; set; }

        /// <summary>
        /// Comment to store in the file.
        /// </summary>
        public string Description { get; set; }
    }
}
