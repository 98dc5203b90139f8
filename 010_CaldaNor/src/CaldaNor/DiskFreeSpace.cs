using System.IO;

namespace CaldaNor
{
    /// <summary>
    /// Free and total space of the drive that holds a path.
    /// </summary>
    public static class DiskFreeSpace
    {
        /// <summary>
        /// Gets the free and total bytes of the drive that holds the path.
        /// </summary>
        /// <returns>False if no drive holds the path; the values are then unchanged.</returns>
        public static bool GetDiskFreeSpaceEx(string path, ref long freeBytesAvailable, ref long totalNumberOfBytes, ref long totalNumberOfFreeBytes)
        {
            DriveInfo drive = GetDrive(path);
            if (drive == null)
                return false;

            freeBytesAvailable = drive.AvailableFreeSpace;
            totalNumberOfBytes = drive.TotalSize;
            totalNumberOfFreeBytes = drive.TotalFreeSpace;
            return true;
        }

        /// <summary>
        /// Returns the bytes available to the user on the drive that holds the path, or -1.
        /// </summary>
        public static long GetAvailableFreeBytes(string path)
        {
            DriveInfo drive = GetDrive(path);
            return drive != null ? drive.AvailableFreeSpace : -1;
        }

        private static DriveInfo GetDrive(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;

            string fullPath = WithSeparator(Path.GetFullPath(path));
            DriveInfo result = null;
            string resultRoot = string.Empty;
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                string root = WithSeparator(drive.RootDirectory.FullName);
                if (root.Length > resultRoot.Length && drive.IsReady &&
                    fullPath.StartsWith(root, System.StringComparison.OrdinalIgnoreCase))
                {
                    result = drive;
                    resultRoot = root;
                }
            }
            return result;
        }

        private static string WithSeparator(string path)
        {
            return Path.EndsInDirectorySeparator(path) ? path : path + Path.DirectorySeparatorChar;
        }
    }
}
