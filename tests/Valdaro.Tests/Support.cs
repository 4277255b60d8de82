/*
 * Test helpers: a temporary data folder published through VALDARO_DATA_PATH, a reflection setter
 * for serialized fields, and a polling wait for files written on another thread. Test
 * parallelization is off for the whole assembly because the environment variable is process-wide
 * state that every test shares.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Valdaro.Tests
{
    /// <summary>
    /// A fresh folder for Application.persistentDataPath, one per test class.
    /// </summary>
    public sealed class DataFolder : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each instance gets its own
        /// folder.
        /// </summary>
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "valdaro-tests-" + Guid.NewGuid().ToString("N"));

        public DataFolder()
        {
            Directory.CreateDirectory(Path);
            Environment.SetEnvironmentVariable("VALDARO_DATA_PATH", Path);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("VALDARO_DATA_PATH", null);
            // A recursive delete also removes subfolders written during the test, such as Debug.
            Directory.Delete(Path, true);
        }
    }

    internal static class Fields
    {
        /// <summary>
        /// Sets a serialized field, as the inspector would.
        /// </summary>
        public static T With<T>(this T target, string field, object value)
        {
            // Walks up the base types because GetField does not return private fields declared in
            // a base class.
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return target;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>
        /// Waits until the thread-pool writer has written the file and closed it.
        /// </summary>
        public static void WaitForFile(string path)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < deadline)
            {
                try
                {
                    if (File.Exists(path))
                    {
                        // With FileShare.None the open fails with IOException while any other
                        // handle is still open, so the loop retries every 20 ms until the file is
                        // closed or ten seconds pass.
                        using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
                        {
                            return;
                        }
                    }
                }
                catch (IOException)
                {
                }
                Thread.Sleep(20);
            }
            throw new TimeoutException("No file written at " + path);
        }
    }
}
