using System.Diagnostics;
using System.Text.RegularExpressions;

namespace CivilDataShortcut
{
    /// <summary>
    /// The library's link to the DMS and its log.
    /// </summary>
    public static class WDManager
    {
        public static DmsConnection Dms { get; set; }

        public static void WriteLog(string message)
        {
            Trace.WriteLine(message, "CivilDataShortcut");
        }

        public static void WriteError(string message)
        {
            Trace.TraceError(message);
        }

        /// <summary>
        /// True when the file lies in a DMS working-copy folder "d" and digits, a "ver..." folder
        /// in between being passed over as GetFileNameWithDMSFolder does.
        /// </summary>
        public static bool LooksLikeDmsPath(string path)
        {
            string dmsName = DataShortcutProject.GetFileNameWithDMSFolder(path);
            return Regex.IsMatch(dmsName, @"^[\\/]d\d+[\\/]", RegexOptions.IgnoreCase);
        }
    }
}
