// Stand-in for UnityEngine.SystemInfo and RuntimePlatform: the device this program runs on. The unique id
// comes from the VALDARO_DEVICE_ID setting (read on each use, so a test may switch devices), else an id made
// once per run; the model and operating system are the host machine's.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11
    }

    public static class SystemInfo
    {
        private static readonly string GeneratedId = Guid.NewGuid().ToString("N");

        public static string deviceUniqueIdentifier
        {
            get
            {
                var setting = Environment.GetEnvironmentVariable("VALDARO_DEVICE_ID");
                return string.IsNullOrEmpty(setting) ? GeneratedId : setting;
            }
        }

        public static string deviceModel => Environment.MachineName;

        public static string operatingSystem => RuntimeInformation.OSDescription;
    }
}
