// Stand-in for Unity's crash report metadata (UnityEngine.CrashReportHandler): no crash service here;
// the metadata is kept in memory, as it would be attached to a crash report.
using System.Collections.Generic;

namespace UnityEngine.CrashReportHandler
{
    public static class CrashReportHandler
    {
        private static readonly Dictionary<string, string> Metadata = new Dictionary<string, string>();

        public static void SetUserMetadata(string key, string value)
        {
            Metadata[key] = value;
        }
    }
}
