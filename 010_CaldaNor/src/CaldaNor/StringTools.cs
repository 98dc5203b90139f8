/*
 * Provides string helpers for shortening a path for display, finding or replacing characters that
 * are invalid in file names, truncating text with or without an ellipsis, and parsing numbers
 * under several cultures. ShortenPathname keeps the path root and the last segment and replaces
 * directories, starting from the longest one, with "...". TruncateWithEllipses builds on Truncate.
 * The two parse methods try the current culture, then en-US, then the invariant culture, and
 * return null only when all three fail.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace CaldaNor
{
    public static class StringTools
    {
        public static string ShortenPathname(string pathname, int maxLength)
        {
            if (pathname.Length <= maxLength) return pathname;
            var pathRoot = Path.GetPathRoot(pathname);

            // Roots longer than three characters get a separator appended, so the Substring below
            // skips past it and the first part is not empty.
            if (pathRoot.Length > 3)
            {
                pathRoot += Path.DirectorySeparatorChar.ToString();
            }

            var pathParts = pathname.Substring(pathRoot.Length)
                .Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var nLength = pathParts.GetLength(0) - 1;

            if (pathParts.GetLength(0) == 1)
            {
                // A lone segment of five characters or fewer is returned whole even if it is too
                // long. For "C:\abcdefgh" with maxLength 8, 3 + 6 >= 8, so the result is
                // "C:\abc...".
                if (pathParts[0].Length > 5)
                {
                    return (pathRoot.Length + 6 >= maxLength)
                        ? $"{pathRoot}{pathParts[0].Substring(0, 3)}..."
                        : $"{pathname.Substring(0, maxLength - 3)}...";
                }
                return pathname;
            }

            // When the root, "...\" and the last segment alone do not fit, every directory is
            // dropped and the last segment may be cut.
            if (pathRoot.Length + 4 + pathParts[nLength].Length > maxLength)
            {
                pathRoot += "...\\";
                var fileNameLength = pathParts[nLength].Length;

                if (fileNameLength < 6)
                {
                    return $"{pathRoot}{pathParts[nLength]}";
                }

                // The larger branch sizes the result to exactly maxLength. With root "C:\...\" (7
                // characters) and maxLength 20, subLength is 10, giving 7 + 10 + 3 = 20.
                var subLength = (pathRoot.Length + 6 >= maxLength)
                    ? 3
                    : maxLength - pathRoot.Length - 3;

                return $"{pathRoot}{pathParts[nLength].Substring(0, subLength)}...";
            }

            if (pathParts.GetLength(0) == 2)
            {
                return $"{pathRoot}...\\{pathParts[1]}";
            }

            // The longest directory, excluding the last segment, is elided first, and the 3 adds
            // back the "..." that replaces it.
            var nMaxLength = 0;
            var nMaxIndex = 0;

            for (var ix = 0; ix < nLength; ix++)
                if (pathParts[ix].Length > nMaxLength)
                {
                    nMaxIndex = ix;
                    nMaxLength = pathParts[ix].Length;
                }

            var nCurrentLength = pathname.Length - nMaxLength + 3;
            var nFirstIndex = nMaxIndex + 1;

            // Each pass widens the elided range by one segment on the left, then one on the right,
            // until the estimate fits or nothing is left to absorb.
            while (nCurrentLength > maxLength)
            {
                if (nMaxIndex > 0)
                {
                    nCurrentLength -= pathParts[--nMaxIndex].Length - 1;
                }

                if (nCurrentLength <= maxLength) break;
                if (nFirstIndex < nLength)
                {
                    nCurrentLength -= pathParts[nFirstIndex++].Length - 1;
                }

                if ((nMaxIndex == 0) && (nFirstIndex == nLength)) break;
            }

            // The path is rebuilt from the kept segments before the elided range, "...\", the kept
            // segments after it, and the last segment.
            var delimitedPath = pathRoot;

            for (var ix = 0; ix < nMaxIndex; ix++)
            {
                delimitedPath += pathParts[ix] + "\\";
            }

            delimitedPath += "...\\";

            for (var ix = nFirstIndex; ix < nLength; ix++)
            {
                delimitedPath += pathParts[ix] + "\\";
            }

            return delimitedPath + pathParts[nLength];
        }

        public static bool ContainsInvalidFileChars(string s)
        {
            return Path.GetInvalidFileNameChars().Any(c => s.IndexOf(c) != -1);
        }

        public static string ReplaceInvalidFileChars(string s, char repl)
        {
            var sb = new StringBuilder(s);
            // Each invalid character is replaced in turn within the same StringBuilder.
            return Path.GetInvalidFileNameChars().Aggregate(sb, (current, c) => current.Replace(c, repl)).ToString();
        }

        public static string Truncate(this string source, int length)
        {
            if (source.Length > length)
            {
                source = source.Substring(0, length);
            }
            return source;
        }

        public static bool IsEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static string TruncateWithEllipses(string source, int length)
        {
            // For lengths of 5 or less, the source is returned unchanged even if it is longer.
            // With length 10, "abcdefghijkl" becomes "abcdefg...".
            if (length > 5)
            {
                var result = source;
                if (source.Length > length)
                {
                    result = Truncate(source, length - 3);
                    result += "...";
                }

                return result;
            }
            return source;
        }

        public static decimal? ParseDecimalStringForAnyCulture(string d)
        {
            decimal value;

            // The order matters: "1,5" gives 1.5 in a culture that uses a comma as the decimal
            // mark, but under en-US the comma is a group separator, so the same string gives 15.
            if (decimal.TryParse(d, NumberStyles.Any, CultureInfo.CurrentCulture, out value))
            {
                return value;
            }

            if (decimal.TryParse(d, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out value))
            {
                return value;
            }

            if (decimal.TryParse(d, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }

            return null;
        }

        public static double? ParseDoubleStringForAnyCulture(string d)
        {
            double value;
            if (double.TryParse(d, NumberStyles.Any, CultureInfo.CurrentCulture, out value))
            {
                return value;
            }

            if (double.TryParse(d, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out value))
            {
                return value;
            }

            if (double.TryParse(d, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }

            return null;
        }
    }
}
