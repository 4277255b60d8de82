/*
 * End-to-end tests seed a save, drive the game through a HostRun script of waits, taps, key
 * presses and look steps, then check the run's log text, the numbered look snapshots and the save
 * files it leaves behind. Each scripted test owns a fresh host in a using block, and Seed must run
 * before Run so the game loads that save. The last test instead builds GameConstants in memory and
 * revives an ObjectiveSessionData against a proxy stage session whose only working member is its
 * clock.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Valdaro.Core;
using Valdaro.Gameplay;
using Xunit;
using static Valdaro.Tests.HostRun;

namespace Valdaro.Tests
{
    /// <summary>
    /// Failing, reviving and restarting a tower run, endless mode and the tower's end, as the player
    /// reaches them from the start; then the rules they rest on.
    /// </summary>
    public class FailEndlessTests
    {
        /// <summary>
        /// A JSON property shared by every seeded save; it is concatenated as the object's last
        /// member, so each seed closes its brace right after it.
        /// </summary>
        private const string Pickups = @"""SeenPickups"": [""Coins"", ""ColorSwap"", ""GiftBox"", ""Inverted"", ""Lives"", ""Speed"", ""Time""]";

        /// <summary>A player who finished the tutorial, Gold Mine and Subway and saved a checkpoint at Carpark.</summary>
        private const string CheckpointAtCarpark = @"{ ""HasCompletedTutorial"": true, ""HasSeenGameModesPopup"": true, ""CheckpointStage"": ""Carpark"",
            ""CompletedStages"": [""Tutorial"", ""Gold Mine"", ""Subway""], ""UnlockedStages"": [""Tutorial"", ""Gold Mine"", ""Subway"", ""Carpark""],
            ""UnlockedPassengerTypes"": [{""ColorId"": ""Blue"", ""TypeId"": ""Normal""}, {""ColorId"": ""Green"", ""TypeId"": ""Normal""},
                {""ColorId"": ""Orange"", ""TypeId"": ""Normal""}, {""ColorId"": ""Blue"", ""TypeId"": ""Heavy""}, {""ColorId"": ""Purple"", ""TypeId"": ""Normal""}], " + Pickups + " }";

        /// <summary>Every tower stage completed, and a stage that is no tower stage ("Rooftop") too.</summary>
        private const string AllStagesCompleted = @"{ ""HasCompletedTutorial"": true, ""HasSeenGameModesPopup"": true,
            ""CompletedStages"": [""Tutorial"", ""Gold Mine"", ""Subway"", ""Carpark"", ""Warehouse"", ""Mall"", ""Office"", ""School"", ""Museum"", ""Rooftop""],
            ""UnlockedStages"": [""Tutorial"", ""Gold Mine"", ""Subway"", ""Carpark"", ""Warehouse"", ""Mall"", ""Office"", ""School"", ""Museum""],
            ""UnlockedPassengerTypes"": [{""ColorId"": ""Blue"", ""TypeId"": ""Normal""}, {""ColorId"": ""Green"", ""TypeId"": ""Normal""}], " + Pickups + " }";

        /// <summary>
        /// Writes the stats save the game reads at start-up; call it before host.Run, or the run
        /// begins from an empty profile.
        /// </summary>
        private static void Seed(HostRun host, string stats)
        {
            host.WriteSave("stats.ld", stats);
        }

        [Fact]
        public void TowerFailRevivesWithCoinsThenAdAndQuitsToMenuAfterConfirmation()
        {
            using (var host = new HostRun())
            {
                Seed(host, CheckpointAtCarpark);
                // With a checkpoint saved, tower mode opens the checkpoint popup, and Resume plays
                // Carpark. Each long wait lets the stage fail with no input. Escape backs out of
                // the quit popup before the second MenuButton is confirmed.
                var run = host.Run("wait 6; tap StartGameButton; wait 2; tap TowermodeButton; wait 2; look; tap ResumeButton; wait 60; " +
                                   "tap CoinLivesButton; wait 60; tap AdLivesButton; wait 60; look; " +
                                   "tap MenuButton; wait 1; key Escape down; wait 0.1; key Escape up; wait 1; look; tap MenuButton; wait 1; tap PopupSubmitButton; wait 3; look");

                // The first look comes right after Tower mode is picked, so the popup sits over
                // the selection panel.
                Assert.Contains("screens: SelectionPanel, CheckpointPopup", Look(run, 1));
                // The first attempt fails, then the coin revive and the ad revive each fail again,
                // so there are three game-overs at the same stage and objective.
                Assert.Equal(3, Regex.Matches(run, @"GameOver \{Stage=Carpark, Objective=1, Reason=TooManyDead").Count);
                Assert.Contains("SpendCoins_PlayOn {Stage=Carpark, Objective=1, CoinsAmount=25", run);
                Assert.Contains("AdWatch_PlayOn {Stage=Carpark", run);
                // Third failure: the next coin revive costs 50 and the one ad revive is used up.
                var third = Look(run, 2);
                // The price cell on the third failure, after one coin revive has already been
                // paid.
                Assert.Contains("| 50 |", third);
                Assert.Contains("CoinLivesButton", third);
                Assert.DoesNotContain("AdLivesButton", third);
                // Backing out of the quit popup keeps the panel; confirming it quits once.
                Assert.Contains("screens: GameOverPanel", Look(run, 3));
                Assert.Single(Regex.Matches(run, "QuitCurrentGame"));
                Assert.Contains("screens: SelectionPanel", Look(run, 4));
                // The starting 200 coins less the single 25-coin revive leaves 175.
                Assert.Contains("\"Balance\": 175", host.ReadSave("ucs.ld"));
                var stats = host.ReadSave("stats.ld");
                // Reaching the popup once is enough to record it in the stats save.
                Assert.Contains("\"HasSeenCheckpointPopup\": true", stats);
                // A tower failure is not an endless score.
                Assert.Contains("\"HighestEndlessScore\": 0.0", stats);
                // The log line the endless leaderboard post would write must not appear.
                Assert.DoesNotContain("leaderboard EndlessMode", run);
            }
        }

        [Fact]
        public void EndlessRunEndsOnDeathPostsItsTimeAndOffersAdCoinsShareReplayAndSpin()
        {
            using (var host = new HostRun())
            {
                // Every tower stage is done, so endless mode is open from the start.
                Seed(host, AllStagesCompleted);
                // The first look shows the endless tutorial popup over the menu. Back closes it,
                // and the run then waits for a death. The lift selector's play button starts the
                // second run before the spin.
                var run = host.Run("wait 6; tap StartGameButton; wait 2; tap EndlessmodeButton; wait 3; look; tap PopupBackButton; wait 60; look; " +
                                   "tap WatchAdButton; wait 3; tap ClaimGiftButton; wait 3; tap ShareButton; wait 1; " +
                                   "tap LiftSelectorPlayButton; wait 60; tap SpinButton; wait 3; look");

                Assert.Contains("EndlessTutorialPopup", Look(run, 1));
                var gameOver = Look(run, 2);
                foreach (var button in new[] { "EndlessMainMenuButton", "ShareButton", "WatchAdButton", "SpinButton", "LiftSelectorPlayButton" })
                    Assert.Contains(button, gameOver);
                // An endless game-over offers a replay through LiftSelectorPlayButton, not
                // Restart.
                Assert.DoesNotContain("RestartButton", gameOver);
                Assert.Contains("[Share stand-in] Share sheet: text", run);
                // A replay starts again from the first stage, and the log shows that reset.
                Assert.Contains("ResetToFirstStage", run);
                Assert.Contains("screens: PrizeWheelPanel", Look(run, 3));
                // 200 to start, 40 for the watched ad offer, 100 for the spin.
                Assert.Contains("\"Balance\": 140", host.ReadSave("ucs.ld"));

                // Both runs reach the endless board as milliseconds survived; the record is the first run's time.
                var posted = Regex.Matches(run, @"posted the score (\d+) to the leaderboard EndlessMode").Select(m => int.Parse(m.Groups[1].Value)).ToList();
                // One post for each of the two endless deaths.
                Assert.Equal(2, posted.Count);
                // The record is saved as float seconds, so it is parsed with the invariant culture
                // to keep the dot as the decimal separator.
                var record = float.Parse(Regex.Match(host.ReadSave("stats.ld"), @"""HighestEndlessScore"": ([\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture);
                // Seconds times 1000 gives milliseconds; the ±1 range absorbs rounding. For
                // example, a record of 41.2345 s is 41234.5 ms, and a post of 41234 or 41235
                // passes.
                Assert.InRange(posted.Max() - record * 1000, -1f, 1f);
                // Endless deaths never log a tower-style GameOver event.
                Assert.DoesNotContain("GameOver {Stage=Endless", run);
            }
        }

        [Fact]
        public void LastTowerStageCompletedPlaysTheCrownCutsceneThenSharesAndStartsAnEndlessRun()
        {
            using (var host = new HostRun())
            {
                // The checkpoint is at Museum, the last tower stage, with every earlier stage
                // completed.
                Seed(host, @"{ ""HasCompletedTutorial"": true, ""HasSeenGameModesPopup"": true, ""CheckpointStage"": ""Museum"",
                    ""CompletedStages"": [""Tutorial"", ""Gold Mine"", ""Subway"", ""Carpark"", ""Warehouse"", ""Mall"", ""Office"", ""School""],
                    ""UnlockedStages"": [""Tutorial"", ""Gold Mine"", ""Subway"", ""Carpark"", ""Warehouse"", ""Mall"", ""Office"", ""School"", ""Museum""],
                    ""UnlockedPassengerTypes"": [{""ColorId"": ""Blue"", ""TypeId"": ""Normal""}, {""ColorId"": ""Green"", ""TypeId"": ""Normal""},
                        {""ColorId"": ""Orange"", ""TypeId"": ""Normal""}, {""ColorId"": ""Blue"", ""TypeId"": ""Heavy""}, {""ColorId"": ""Purple"", ""TypeId"": ""Normal""},
                        {""ColorId"": ""Yellow"", ""TypeId"": ""Normal""}, {""ColorId"": ""Orange"", ""TypeId"": ""Heavy""}, {""ColorId"": ""Red"", ""TypeId"": ""Normal""},
                        {""ColorId"": ""Red"", ""TypeId"": ""Large""}, {""ColorId"": ""Green"", ""TypeId"": ""Confused""}], " + Pickups + " }");
                // The game's debug input completes Museum's two objectives; the lift then flies up to the gift.
                var run = host.Run("wait 6; tap SettingsButton; wait 2; tap EnableObjectiveCompleteButton; tap BackButton; wait 2; " +
                                   "tap StartGameButton; wait 2; tap TowermodeButton; wait 2; tap ResumeButton; wait 9; " +
                                   "key S down; wait 0.1; key S up; wait 12; key S down; wait 0.1; key S up; wait 14; " +
                                   "key UpArrow down; wait 6; key UpArrow up; wait 3; tapworld 0 5; wait 6; tap ClaimGiftButton; wait 10; look; wait 20; look; " +
                                   "tap ShareButton; wait 1; tap ProceedButton; wait 3; look; tap LetsPlayButton; wait 5; look");

                // The final cutscene's music cue confirms that the tower end was reached.
                Assert.Contains("Music plays CutSceneFinal", run);
                // The cutscene runs its fixed length before the share panel.
                Assert.DoesNotContain("EndSharePanel", Look(run, 1));
                // The second look comes 20 seconds after the first.
                Assert.Contains("screens: EndSharePanel", Look(run, 2));
                Assert.Contains("Share_EndGame", run);
                Assert.Contains("screens: EndPanel", Look(run, 3));
                Assert.Contains("EndlessTutorialPopup", Look(run, 4));
                var stats = host.ReadSave("stats.ld");
                // [^\]]* keeps the match inside the CompletedStages array, so a "Museum" elsewhere
                // in the save can't satisfy it.
                Assert.Matches(@"""CompletedStages"": \[[^\]]*""Museum""", stats);
                // The trailing comma pins the value, so a count such as 10 or 12 can't match.
                Assert.Contains("\"TowerCompletedSession\": 1,", stats);
            }
        }

        [Fact]
        public void CheckpointPopupOffersTheFirstStageOnceAndRestartAfterFailingKeepsTheStage()
        {
            using (var host = new HostRun())
            {
                Seed(host, CheckpointAtCarpark);
                // The first Restart is tapped in the checkpoint popup, and the second on the
                // game-over panel after the stage fails.
                var first = host.Run("wait 6; tap StartGameButton; wait 2; tap TowermodeButton; wait 2; tap RestartButton; wait 60; tap RestartButton; wait 60");
                // Restart in the popup starts the first tower stage, not the saved checkpoint; restarting after
                // the failure plays the failed stage again (checkpoint at the start of a stage).
                Assert.Equal(2, Regex.Matches(first, @"GameOver \{Stage=Gold Mine, Objective=1").Count);
                Assert.DoesNotContain("Stage=Carpark", first);
                // Two Restart taps leave a single counted restart in the save.
                Assert.Contains("\"CurrentRestarts\": 1", host.ReadSave("stats.ld"));

                // The second run uses the same host, so it reads the save the first run wrote.
                var second = host.Run("wait 6; tap StartGameButton; wait 2; tap TowermodeButton; wait 2; look");
                Assert.Contains("screens: TowerStageSelectionPanel", Look(second, 1));
                // The popup is shown only once per save.
                Assert.DoesNotContain("CheckpointPopup", second);
            }
        }

        [Fact]
        public void ReviveCostRisesPerReasonAndRevivesAddLivesOrTime()
        {
            // With sets private serialized fields by name, so these strings must match
            // GameConstants' field names exactly.
            var constants = ScriptableObject.CreateInstance<GameConstants>()
                .With("_reviveLivesAttemptCosts", new[] { 25, 50, 100 }).With("_reviveLivesAttemptMultiplier", 1.25f)
                .With("_reviveTimeAttemptCosts", new[] { 30 }).With("_reviveTimeAttemptMultiplier", 2f)
                .With("_reviveSettings", new System.Collections.Generic.List<GameConstants.ReviveSettings>
                {
                    new GameConstants.ReviveSettings().With("_method", ReviveMethod.WatchedAd).With("_livesGained", 1).With("_restoreLives", false).With("_secondsGained", 15),
                    new GameConstants.ReviveSettings().With("_method", ReviveMethod.UseCoins).With("_restoreLives", true).With("_secondsGained", 20)
                });
            // Past the table, each cost is the previous cost times the multiplier, rounded down:
            // 100 × 1.25 = 125, then 125 × 1.25 = 156.25, giving 156.
            Assert.Equal(new[] { 25, 50, 100, 125, 156 }, Enumerable.Range(0, 5).Select(a => constants.GetCostForRevive(FailReason.TooManyDead, a)));
            // A one-entry table gives 30 first, then doubles it: 30 × 2 = 60, then 60 × 2 = 120.
            Assert.Equal(new[] { 30, 60, 120 }, Enumerable.Range(0, 3).Select(a => constants.GetCostForRevive(FailReason.TimeDepleted, a)));
            Assert.Equal((15, 20), (constants.GetSecondsForReviveMethod(ReviveMethod.WatchedAd), constants.GetSecondsForReviveMethod(ReviveMethod.UseCoins)));

            // All three lives lost: coins give every life back, an ad one life.
            var objective = new Objective { MaximumDeathCount = 3 };
            // Each pair is a revive method and the lives expected to be left afterwards.
            foreach (var (method, left) in new[] { (ReviveMethod.UseCoins, 3), (ReviveMethod.WatchedAd, 1) })
            {
                // Three dead passengers against a maximum of three means no lives are left before
                // the revive.
                var attempt = new ObjectiveSessionData(StageAt(12f), objective) { DeadPassengers = 3 };
                // The lives gained come from the method's settings: coins restore the whole
                // maximum, and an ad adds one life.
                attempt.Revive(constants.GetLivesForReviveMethod(method, objective), null);
                // RevivedAt takes the stage clock's time, which is 12 seconds here.
                Assert.Equal((left, 12f), (attempt.NumberOfLives - attempt.DeadPassengers, attempt.RevivedAt.Value));
            }
        }

        /// <summary>A stage session whose clock reads the given time (the only member a revive reads).</summary>
        private static IStageSession StageAt(float elapsed)
        {
            // DispatchProxy.Create makes a runtime type that derives from Clock and implements
            // IStageSession, which is why Clock must be public, unsealed and
            // parameterless-constructible.
            var stage = DispatchProxy.Create<IStageSession, Clock>();
            ((Clock)(object)stage).Elapsed = elapsed;
            return stage;
        }

        /// <summary>
        /// The proxy base that holds the clock value the proxy answers with.
        /// </summary>
        public class Clock : DispatchProxy
        {
            public float Elapsed;

            /// <summary>
            /// Only the ElapsedTime getter answers; any other member throws NotSupportedException,
            /// so a revive that reads more of the session fails this test.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.Name == "get_ElapsedTime" ? Elapsed : throw new NotSupportedException(targetMethod.Name);
        }
    }
}
