/*
 * Stateless helpers that turn tick counts into duration or clock text, parse booleans, query
 * strings and colors, shorten long Windows paths for display, copy directory trees and join arrays
 * into comma-separated text. The methods are independent; only CopyDirectory calls anything here,
 * and it calls itself once per subdirectory.
 */
using System;
using System.Linq;
using System.Text;
using RosterViewerLib.SimpleFramework.Media;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using RosterViewerLib.SimpleFramework;
using System.IO;
using Path = System.IO.Path;

namespace Optimization {
    internal class MiscUtilities {
        // Converts a value in ticks into a readable string
        internal static string FormatDuration(long aTicks) {
            // Zero gives "0"; otherwise hours and minutes always appear, even at zero, while days
            // and seconds appear only when positive.
            if (aTicks == 0)
                return "0";

            TimeSpan timeSpan = new TimeSpan(aTicks);

            StringBuilder stringBuilder = new StringBuilder();
            if (timeSpan.Days > 1)
                stringBuilder.Append(timeSpan.Days.ToString() + " days");
            else if (timeSpan.Days == 1)
                stringBuilder.Append("1 day");

            if (stringBuilder.Length > 0)
                stringBuilder.Append(", ");

            // Example: 3725 seconds has no days, so there is no leading comma, and the result is
            // "1 hr, 2 mins, 5 secs".
            if (timeSpan.Hours != 1)
                stringBuilder.Append(timeSpan.Hours.ToString() + " hrs, ");
            else
                stringBuilder.Append("1 hr, ");
            if (timeSpan.Minutes != 1)
                stringBuilder.Append(timeSpan.Minutes.ToString() + " mins");
            else
                stringBuilder.Append("1 min");

            if (timeSpan.Seconds > 0) {
                if (stringBuilder.Length > 0)
                    stringBuilder.Append(", ");
                if (timeSpan.Seconds > 1)
                    stringBuilder.Append(timeSpan.Seconds.ToString() + " secs");
                else
                    stringBuilder.Append("1 sec");
            }

            return stringBuilder.ToString();
        }

        internal static string FormatClock(long aTicks) {
            TimeSpan timeSpan = new TimeSpan(aTicks);
            // Backslashes escape the literal separators; a day or more adds the day count, so 26
            // hours gives "1.02:00:00".
            if (timeSpan.Days < 1)
                return timeSpan.ToString("hh\\:mm\\:ss");
            else
                return timeSpan.ToString("d\\.hh\\:mm\\:ss");
        }

        internal static bool IsNumericChar(char a) {
            // Control characters such as backspace also count, alongside digits and '.'.
            return char.IsDigit(a) || char.IsControl(a) || a == '.';
        }

        internal static bool ParseBool(String a) {
            Boolean result;
            // Only "true" or "false", in any letter case, parse; anything else, null included, is
            // logged and read as false.
            if (Boolean.TryParse(a, out result)) {
                return result;
            }
            else {
                Console.WriteLine("Unable to parse boolean string '{0}'.", a == null ? "<null>" : a);
                return false;
            }
        }

        internal static NameValueCollection ParseQuery(string aQueryString) {
            System.Collections.Specialized.NameValueCollection _filter = new System.Collections.Specialized.NameValueCollection();
            // Everything through the first '?' is dropped, so a full URL or a bare query both
            // work; the argument must not be null.
            if (aQueryString.Contains("?"))
                aQueryString = aQueryString.Substring(
                    aQueryString.IndexOf('?') + 1
                );

            string[] parts = Regex.Split(aQueryString, "&");

            for (int i = 0; i < parts.Length; i++) {
                // Only a part with exactly one '=' keeps its value; the others keep just their
                // first piece as the name. Example: "x?a=1&b&c=2=3" gives a="1", b="" and c="".
                string[] _parts = Regex.Split(parts[i], "=");
                if (_parts.Length == 2)
                    _filter.Add(Uri.UnescapeDataString(_parts[0]), Uri.UnescapeDataString(_parts[1]));
                else
                    _filter.Add(Uri.UnescapeDataString(_parts[0]), string.Empty);
            }

            return _filter;
        }

        internal static SColor ParseColorSafe(string aColorString) {
            try {
                // Any parse failure yields white.
                return SColor.ParseColor(aColorString);
            }
            catch (Exception) {
                return SColors.White;
            }
        }

        internal static string ShortenPath(string aFilePath) {
            // Keeps the drive or leading backslash, two leading folders and two trailing segments,
            // and replaces the middle with "...", so "C:\a\b\c\d\e\f.txt" becomes
            // "C:\a\b\...\e\f.txt"; paths that don't match come back unchanged.
            if (Regex.IsMatch(aFilePath, @"^(\w+:|\\)(\\[^\\]+\\[^\\]+\\).*(\\[^\\]+\\[^\\]+)$")) {
                return Regex.Replace(aFilePath, @"^(\w+:|\\)(\\[^\\]+\\[^\\]+\\).*(\\[^\\]+\\[^\\]+)$", "$1$2...$3");
            }

            return aFilePath;
        }

        internal static void CopyDirectory(string aSourceDirectory, string aDestinationDirectory, bool aIsRecursiveCopyRequired, bool aIsSourceOverwriteRequested) {
            DirectoryInfo directoryInfo = new DirectoryInfo(aSourceDirectory);

            if (!directoryInfo.Exists) {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: "
                    + aSourceDirectory);
            }

            // Subdirectories are listed before the destination is created, so a destination made
            // inside the source is left out of this level's recursion.
            DirectoryInfo[] directoryInfos = directoryInfo.GetDirectories();

            if (!Directory.Exists(aDestinationDirectory)) {
                Directory.CreateDirectory(aDestinationDirectory);
            }

            FileInfo[] fileInfos = directoryInfo.GetFiles();
            foreach (FileInfo File in fileInfos) {
                string temppath = Path.Combine(aDestinationDirectory, File.Name);
                // With overwrite off, CopyTo throws if the target file exists.
                File.CopyTo(temppath, aIsSourceOverwriteRequested);
            }

            if (aIsRecursiveCopyRequired) {
                foreach (DirectoryInfo subdir in directoryInfos) {
                    string temppath = Path.Combine(aDestinationDirectory, subdir.Name);
                    MiscUtilities.CopyDirectory(subdir.FullName, temppath, aIsRecursiveCopyRequired, aIsSourceOverwriteRequested);
                }
            }
        }

        internal static string JoinInts(int[] aValues) {
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < aValues.Length; i++) {
                if (i > 0)
                    stringBuilder.Append(", ");
                // An empty array yields an empty string.
                stringBuilder.Append(aValues[i]);
            }
            return stringBuilder.ToString();
        }

        internal static string JoinObjects(object[] aValues) {
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < aValues.Length; i++) {
                if (i > 0)
                    stringBuilder.Append(", ");
                // Elements must be non-null, since ToString is called directly.
                stringBuilder.Append(aValues[i].ToString());
            }
            return stringBuilder.ToString();
        }
    }
}
