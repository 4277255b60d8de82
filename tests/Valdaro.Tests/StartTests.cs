/*
 * Checks that the first start shows the tutorial HUD, creates the three save files and counts one
 * session, while a start after stats.ld marks the tutorial as completed opens the selection panel
 * instead; every start, even a short one, raises AppSessionCount.
 */
using System.IO;
using Xunit;

namespace Valdaro.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartGoesToTutorialAndLaterStartsToSelection()
        {
            using (var host = new HostRun())
            {
                var first = host.Run("wait 8; look");
                Assert.Contains("[screen] HUDPanel", first);
                Assert.Contains("Start new objective", first);
                foreach (var file in new[] { "stats.ld", "profile.ld", "ucs.ld" })
                    Assert.True(File.Exists(Path.Combine(host.DataPath, "Debug", file)), file);
                Assert.Contains("\"AppSessionCount\": 1", host.ReadSave("profile.ld"));

                var stats = Path.Combine(host.DataPath, "Debug", "stats.ld");
                // Editing the saved JSON on disk between runs stands in for finishing the
                // tutorial; if the text does not match exactly, Replace changes nothing and the
                // check below fails.
                File.WriteAllText(stats, File.ReadAllText(stats).Replace("\"HasCompletedTutorial\": false", "\"HasCompletedTutorial\": true"));
                var second = host.Run("wait 8; look");
                Assert.Contains("screens: SelectionPanel", second);
                // Each start counts, one that only shows the menu too.
                host.Run("wait 4");
                // Counted runs: 1 after the first, 2 after the second, 3 after the four-second
                // one.
                Assert.Contains("\"AppSessionCount\": 3", host.ReadSave("profile.ld"));
            }
        }
    }
}
