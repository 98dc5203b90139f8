/*
 * Declares a WPF window whose constructor only loads its XAML-defined content, plus an empty view
 * model deriving from ViewModelBase.
 */
namespace ExplorerPlugins.FileInfoDialog
{
    using System.Windows;
    using System.Windows.Controls;
    using WpfTools.MVVM;

    /// <summary>
    /// Interaction logic for DlgFileInfo.xaml
    /// </summary>
    public partial class DlgFileInfo : Window
    {
        public DlgFileInfo()
        {
            this.InitializeComponent();
        }
    }

    public class DlgFileInfoViewModel : ViewModelBase
    {
    }
}
