/*
 * Wraps one available layout entry, given as an ID, a name and an image path, as a bindable item.
 * The constructor builds a MeaIdentifier from the first two values. When an image string is given,
 * it loads it as a bitmap, and if loading throws it uses a packaged default image and traces the
 * failing path. Equality compares only the identifier's ID, so two items that differ only in name
 * or icon count as equal.
 */
using WpfTools.MVVM;

namespace GalteLio.Layout;

/// <summary>
/// Describes an available, displayable layout
/// </summary>
public class MeaGuiItem : ViewModelBase, System.IEquatable<MeaGuiItem>
{
    public MeaIdentifier MeaID { get; private set; }
    public System.Windows.Media.ImageSource MeaIcon { get; private set; } = null;

    public MeaGuiItem((string meaID, string meaName, string meaImage) availableMeaID)
    {
        MeaID = new MeaIdentifier(availableMeaID.meaID, availableMeaID.meaName);
        // With a null image string the loading is skipped and MeaIcon stays null.
        if (availableMeaID.meaImage is { })
        {
            try
            {
                MeaIcon = MeaImageFromString(availableMeaID.meaImage);
            }
            catch (System.Exception)
            {
                MeaIcon = MeaImageFromString("pack://application:,,,/BranelorCorePlugins;component/BranelorDataAcquisition/Resources/Images/DefaultMea.png");
                System.Diagnostics.Trace.TraceInformation("Could not create bitmap image: " + availableMeaID.meaImage);
            }   
        }
    }

    public bool Equals(MeaGuiItem other)
    {
        if (other is null)
        {
            return false;
        }
        else
        {
            return MeaID.Equals(other.MeaID);
        }
    }

    /// <summary>
    /// System.Uri(string) throws on a string that is not an absolute URI, and any error raised
    /// while loading reaches the constructor's catch.
    /// </summary>
    private static System.Windows.Media.Imaging.BitmapImage MeaImageFromString(string meaImage)
    {
        System.Windows.Media.Imaging.BitmapImage bmpImage = new System.Windows.Media.Imaging.BitmapImage();
        bmpImage.BeginInit();
        bmpImage.UriSource = new System.Uri(meaImage);
        bmpImage.EndInit();
        return bmpImage;
    }
}
