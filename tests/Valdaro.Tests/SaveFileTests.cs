/*
 * Checks that save files written through an EncryptionService component read back to the same
 * values with and without encryption, and that a missing or altered encrypted save gives a default
 * object instead. The constructor builds the component inside a registered scene and invokes its
 * non-public Reset, so the key and vector exist before any test writes. Each test writes, waits
 * for the file, then reads it back. ReadDataOrDefault returns false when the file was read and
 * true when a default was handed back.
 */
using System.IO;
using System.Reflection;
using Fox.Helpers;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Valdaro.Core;
using Valdaro.User;
using Xunit;

namespace Valdaro.Tests
{
    /// <summary>
    /// Save files: WriteData / ReadDataOrDefault with the scene's EncryptionService.
    /// </summary>
    public class SaveFileTests : IClassFixture<DataFolder>
    {
        private readonly EncryptionService _service;

        public SaveFileTests(DataFolder folder)
        {
            EncryptionService service = null;
            // The component is only created when the scene loads, so the lambda captures service
            // and LoadScene on the next line assigns it.
            SceneManager.RegisterScene("T", () => service = new GameObject("Services").AddComponent<EncryptionService>());
            SceneManager.LoadScene("T");
            // Unity calls Reset when the component is added in the editor: it makes the key and vector.
            typeof(EncryptionService).GetMethod("Reset", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, null);
            _service = service;
        }

        [Theory, InlineData(false), InlineData(true)]
        public void ProfileRoundTrips(bool encrypt)
        {
            // The bool is part of the file name, giving profileFalse.ld and profileTrue.ld, so the
            // two theory cases never share a file.
            var path = Path.Combine(Application.persistentDataPath, "profile" + encrypt + ".ld");
            var profile = new UserProfile { SessionCount = 7 };
            // A single call before writing, so the read-back profile is expected to hold
            // AppSessionCount 1 beside the SessionCount of 7.
            profile.UpdateAppSessionCount();

            _service.WriteData(new FileInfo(path), profile, encrypt);
            Fields.WaitForFile(path);

            // Plain JSON shows the field name, and the encrypted text must not.
            Assert.Equal(!encrypt, File.ReadAllText(path).Contains("SessionCount"));
            // False here means the file was read rather than replaced by a default.
            Assert.False(_service.ReadDataOrDefault(new FileInfo(path), out UserProfile read, encrypt));
            Assert.Equal((7, 1), (read.SessionCount, read.AppSessionCount));
        }

        [Fact]
        public void MissingOrTamperedSaveGivesDefaultAndIsMovedAside()
        {
            var path = Path.Combine(Application.persistentDataPath, "stats.ld");
            // No file exists yet, so the result is true and a default profile with SessionCount 0.
            Assert.True(_service.ReadDataOrDefault(new FileInfo(path), out UserProfile missing, true));
            Assert.Equal(0, missing.SessionCount);

            _service.WriteData(new FileInfo(path), new UserProfile { SessionCount = 3 }, true);
            Fields.WaitForFile(path);
            // Replaces the encrypted save with plain JSON for a valid profile, which the encrypted
            // read must still reject.
            File.WriteAllText(path, JsonConvert.SerializeObject(new UserProfile { SessionCount = 999 }));

            Assert.True(_service.ReadDataOrDefault(new FileInfo(path), out UserProfile tampered, true));
            Assert.Equal(0, tampered.SessionCount);
            // The rejected file is not kept at its path: exactly one stats_corrupted_*.ld file
            // takes its place in the data folder.
            Assert.False(File.Exists(path));
            Assert.Single(Directory.GetFiles(Application.persistentDataPath, "stats_corrupted_*.ld"));
        }
    }
}
