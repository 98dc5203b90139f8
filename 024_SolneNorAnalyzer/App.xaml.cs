using System.Windows;

namespace AnalyzerMain
{
    /// <summary>
    /// Interaction logic for App.xaml: the start of the analyzer, opens the MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
