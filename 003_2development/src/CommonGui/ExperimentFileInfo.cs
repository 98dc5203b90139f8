/*
 * Holds the details of one saved experiment file, namely its names, description, date, directory
 * and setup image, as plain settable properties.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows.Media;


namespace CommonGui
{
    public class ExperimentFileInfo
    {
        public string FileName { get; set; }
        public string Description { get; set; }
        public string OriginalFileName { get; set; }
        public DateTime FileDate { get; set; }
        public string FileDirectory { get; set; }

        public BitmapImage SetupBitmapImage { get; set; }
        public ImageSource SetupBitmapImageUri { get; set; }
    }

}
