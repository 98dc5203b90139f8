using System;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WpfTools
{
    /// <summary>
    /// Loads bitmaps from files and resources.
    /// </summary>
    public static class BitmapResourceTools
    {
        /// <summary>Where the program's own images stand (pack URI of its Resources folder).</summary>
        private const string ResourceFolderUri = "pack://application:,,,/Resources/";

        /// <summary>
        /// Loads an image file completely, so the file is not kept open.
        /// </summary>
        /// <param name="fileName">path of the image file</param>
        /// <returns>the frozen image</returns>
        public static BitmapImage GetImage(string fileName)
        {
            // RelativeOrAbsolute lets both absolute paths and relative file names through without
            // a UriFormatException.
            return LoadImage(new Uri(fileName, UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Loads the image at <paramref name="uri"/>; if that fails, the image <paramref name="imageNotFoundName"/>
        /// of the program's Resources folder.
        /// </summary>
        /// <param name="uri">location of the image</param>
        /// <param name="imageNotFoundName">file name of the image shown instead</param>
        /// <returns>the image, or null if neither can be loaded</returns>
        public static ImageSource GetImageSourceFromUri(Uri uri, string imageNotFoundName)
        {
            try
            {
                // Any load error is only traced and then the fallback image is tried, so callers
                // never see the exception.
                return LoadImage(uri);
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("Could not load image " + uri + ": " + ex.Message);
            }
            try
            {
                return LoadImage(new Uri(ResourceFolderUri + imageNotFoundName));
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("Could not load image " + imageNotFoundName + ": " + ex.Message);
                return null;
            }
        }

        private static BitmapImage LoadImage(Uri uri)
        {
            var image = new BitmapImage();
            image.BeginInit();
            // OnLoad reads the whole image during EndInit. This closes the file and raises load
            // errors here, inside the callers' try blocks.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.UriSource = uri;
            image.EndInit();
            // Once frozen, the image can no longer be changed and can be used from threads other
            // than the one that loaded it.
            image.Freeze();
            return image;
        }
    }
}
