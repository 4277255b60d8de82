using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Valdaro.Core;
using Valdaro.Services;
using Valdaro.User;
using VoxelBusters.NativePlugins;
using Xunit;
using static Valdaro.Tests.HostRun;

namespace Valdaro.Tests
{
    /// <summary>
    /// The services as the player reaches them from the start: leaderboards, sharing and rating,
    /// notifications, settings and language, sound, analytics, bot play and the test loop.
    /// </summary>
    public class ServicesTests
    {
        /// <summary>A player who finished the tutorial and Gold Mine (Subway is next, stage order 3).</summary>
        private const string SubwayNext = @"{ ""HasCompletedTutorial"": true, ""HasSeenGameModesPopup"": true, ""CheckpointStage"": ""Gold Mine"",
            ""CompletedStages"": [""Tutorial"", ""Gold Mine""], ""UnlockedStages"": [""Tutorial"", ""Gold Mine"", ""Subway""],
            ""UnlockedPassengerTypes"": [{""ColorId"": ""Blue"", ""TypeId"": ""Normal""}, {""ColorId"": ""Green"", ""TypeId"": ""Normal""},
                {""ColorId"": ""Orange"", ""TypeId"": ""Normal""}, {""ColorId"": ""Blue"", ""TypeId"": ""Heavy""}],
            ""UnlockedPassengerVariations"": [""Normal"", ""Heavy""],
            ""SeenPickups"": [""Coins"", ""ColorSwap"", ""GiftBox"", ""Inverted"", ""Lives"", ""Speed"", ""Time""] }";

        /// <summary>A player who finished the tutorial (Gold Mine is next).</summary>
        private const string GoldMineNext = @"{ ""HasCompletedTutorial"": true, ""HasSeenGameModesPopup"": true,
            ""CompletedStages"": [""Tutorial""], ""UnlockedStages"": [""Tutorial"", ""Gold Mine""],
            ""UnlockedPassengerTypes"": [{""ColorId"": ""Blue"", ""TypeId"": ""Normal""}, {""ColorId"": ""Green"", ""TypeId"": ""Normal""}],
            ""UnlockedPassengerVariations"": [""Normal""], ""SeenPickups"": [""Coins"", ""ColorSwap"", ""GiftBox"", ""Inverted"", ""Lives"", ""Speed"", ""Time""] }";

        /// <summary>
        /// Enables endless mode in settings, then starts it from the mode choice and dismisses the
        /// popup shown on entry.
        /// </summary>
        private const string ToEndless = "tap SettingsButton; wait 2; tap EnableEndlessButton; tap BackButton; wait 2; " +
                                         "tap StartGameButton; wait 1; tap EndlessmodeButton; wait 5; tap PopupBackButton";

        /// <summary>Into Gold Mine with the game's debug key for completing objectives (the S key) turned on.</summary>
        private const string ToGoldMine = "tap SettingsButton; wait 2; tap EnableObjectiveCompleteButton; tap BackButton; wait 2; " +
                                          "tap StartGameButton; wait 1; tap TowermodeButton; wait 2; tap Gold Mine; wait 1; tap PlayButton; wait 6";

        /// <summary>
        /// Dismisses the popup, hides the objective window, then holds S for 0.2 seconds. This
        /// completes the current objective only after EnableObjectiveCompleteButton was tapped in
        /// the same run.
        /// </summary>
        private const string CompleteObjective = "tap PopupBackButton; tap HideObjectiveWindowButton; wait 2; key S down; wait 0.2; key S up; wait 6";

        /// <summary>
        /// stats defaults to SubwayNext; with sessions at 0, profile.ld is not written at all.
        /// </summary>
        private static void Seed(HostRun host, string stats = SubwayNext, int sessions = 0)
        {
            host.WriteSave("stats.ld", stats);
            // The profile holds the session count plus lift 1, which is both selected and listed
            // as acquired.
            if (sessions > 0)
                host.WriteSave("profile.ld", $"{{ \"AppSessionCount\": {sessions}, \"SelectedLiftId\": \"1\", \"Lifts\": [{{ \"LiftId\": \"1\", \"AquiredAt\": \"2026-01-01T00:00:00Z\" }}] }}");
        }

        /// <summary>Plays a tower stage by completing each objective with the game's debug key, then flies up to
        /// the stage-end gift and opens it.</summary>
        private static string PlayTowerStage(string stage, int objectives) =>
            "tap SettingsButton; wait 2; tap EnableObjectiveCompleteButton; tap BackButton; wait 2; " +
            $"tap StartGameButton; wait 1; tap TowermodeButton; wait 2; tap {stage}; wait 1; tap PlayButton; wait 6; " +
            string.Concat(Enumerable.Repeat(CompleteObjective + "; ", objectives)) +
            "wait 8; press UpButton; wait 8; release UpButton; wait 2; tapworld 0 5; wait 5";

        [Fact]
        public void EndlessScoreIsPostedToItsBoardAndShared()
        {
            using (var host = new HostRun())
            {
                Seed(host);
                // Enters endless mode, leaves it unattended for 90 seconds until it ends, then
                // opens the share sheet from the game-over screen.
                var run = host.Run("wait 4; " + ToEndless + "; wait 90; look; tap ShareButton; wait 1");

                Assert.Contains("screens: GameOverPanel", Look(run, 1));
                // The endless score is the survived time in milliseconds.
                var posted = int.Parse(Regex.Match(run, @"Successfully posted the score (\d+) to the leaderboard EndlessMode").Groups[1].Value);
                // Parsed with the invariant culture so the decimal point reads the same on any
                // machine.
                var record = float.Parse(Regex.Match(host.ReadSave("stats.ld"), @"""HighestEndlessScore"": ([\d.]+)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
                // One millisecond either way is allowed for rounding. For example, a record of
                // 12.3456 gives 12345 and accepts any posted value from 12344 to 12346.
                Assert.InRange(posted, (int)(record * 1000) - 1, (int)(record * 1000) + 1);
                // The endless score's share sheet.
                Assert.Matches($@"Share sheet: text ""I kept the lift running for {record:F} seconds in Valdaro's endless mode. Can you beat it\?\nhttps://play.google.com/", run);
            }
        }

        [Fact]
        public void LeaderboardButtonInTheEditorOpensThePanelWithTheProxyBoard()
        {
            using (var host = new HostRun())
            {
                Seed(host);
                // With VALDARO_EDITOR set, LeaderboardButton opens the in-game panel filled from
                // the proxy board; Look(…, 1) is the text of the first look.
                var look = Look(host.Run("wait 4; tap LeaderboardButton; wait 4; look", new Dictionary<string, string> { ["VALDARO_EDITOR"] = "1" }), 1);

                // The proxy board's places 2-10 in the list, its first place and the local player below.
                Assert.Contains("screens: LeaderboardPanel", look);
                // Places 2 to 10 are listed in order as name, score and rank.
                Assert.Contains("Noah | 91,000 | 2 | Mia | 84,000 | 3 |", look);
                // After the list come first place and the local player, shown with score 0 and
                // rank 0.
                Assert.Contains("Finn | 35,000 | 10 | Ava | 98,000 | 1 | You | 0 | 0 |", look);
            }
        }

        [Fact]
        public void ShareAppRateAndNewPassengerSheetsComeOnTheirCountsOnce()
        {
            using (var host = new HostRun())
            {
                // Two earlier sessions make this run the third, the trigger for the share prompt
                // seen at the first look.
                Seed(host, sessions: 2);
                // Accepts the share prompt, clears Subway, and claims the gift around the rate
                // prompt, which VALDARO_RATE_ANSWER answers with rate. It then shares the
                // passenger card, goes to the menu, confirms the popup there and opens the
                // leaderboard.
                var run = host.Run("wait 4; look; tap PopupSubmitButton; wait 3; " + PlayTowerStage("Subway", 2) + "; " +
                                   "tap ClaimGiftButton; wait 1; look; tap PopupSubmitButton; wait 1; tap ClaimGiftButton; wait 16; " +
                                   "tap PopupBackButton; wait 2; tap ShareButton; wait 3; " +
                                   "tap MenuButton; wait 4; tap MenuButton; wait 1; tap PopupSubmitButton; wait 4; tap LeaderboardButton; wait 1",
                                   new Dictionary<string, string> { ["VALDARO_RATE_ANSWER"] = "rate" });

                // Third session: the share prompt; sharing gives the share coins.
                Assert.Contains("Share Valdaro | Tell your friends about Valdaro and get 25 coins!", Look(run, 1));
                Assert.Contains("[Share stand-in] Share sheet: text \"\", url \"https://play.google.com/store/apps/details?id=com.calteren.valdaro\"", run);
                // Subway is stage order 3: the rate prompt comes before the gift is claimed, once (the
                // other popup shown before the quit confirmation is the share prompt).
                Assert.Contains("Enjoying Valdaro? | Tell us what you think in the store. | Rate | Later", Look(run, 2));
                // Only the output before the first "> tap MenuButton" is searched, and the regex
                // counts screen lines naming GenericPopup.
                Assert.Equal(2, Regex.Matches(run.Split("> tap MenuButton")[0], @"\[screen\] [^\n]*GenericPopup").Count);
                // Rated: the store page opens and the rating is reported.
                Assert.Contains("Application.OpenURL market://details?id=com.calteren.valdaro", run);
                // Analytics events are printed with their fields in braces.
                Assert.Contains("Social_AppRate {Accepted=True", run);
                Assert.Contains("CoinGift {Stage=Subway", run);
                // The completed stage's score goes to the tower board, which LeaderboardButton shows ranked.
                var score = Regex.Match(run, @"Successfully posted the score (\d+) to the leaderboard TOP_PLAYERS").Groups[1].Value;
                Assert.Contains($"[Game services stand-in]   1  Local Player  {score}", run);
                // The unlocked passenger's card is shared as an image.
                Assert.Contains("Share sheet: text \"\", url \"\", image attached", run);
                // The share event names Commuter as the unlocked passenger.
                Assert.Contains("Share_PassengerUnlock {PassengerNames=Commuter", run);

                // Both prompt records hold trigger value 3, are consumed and store a positive
                // answer. The exact two-space indented JSON with \n line ends is matched.
                Assert.Contains("\"TriggerValue\": 3,\n      \"HasBeenConsumed\": true,\n      \"Response\": true", File.ReadAllText(Path.Combine(host.DataPath, "notifications_shareApp.json")));
                Assert.Contains("\"TriggerValue\": 3,\n      \"HasBeenConsumed\": true,\n      \"Response\": true", File.ReadAllText(Path.Combine(host.DataPath, "notifications_rateApp.json")));
            }
        }

        [Fact]
        public void LocalNotificationsAreCancelledAndScheduledAgainOnReturnAndTheStatisticsKept()
        {
            using (var host = new HostRun())
            {
                Seed(host, GoldMineNext);
                // Losing and regaining focus is the return the test name refers to.
                var run = host.Run("wait 4; focus off; wait 1; focus on; wait 4");

                // Push is accepted on this device: the progress tag goes to OneSignal once it is ready.
                Assert.Contains("[OneSignal stand-in] Tag TutorialDone = ", run);
                // The start schedules them; coming back cancels them and schedules them again.
                var starts = run.Split("> focus on");
                // Splitting on the focus-on step gives the start part and the return part; the
                // return cancels the three scheduled earlier.
                Assert.Contains("Cancelled 3 notification(s)", starts[1]);
                foreach (var back in starts)
                {
                    // Both parts schedule three notifications at one, three and two days from now.
                    // Only the date is pinned, and any time of day is accepted.
                    Assert.Matches($@"Scheduled \d+ for {DateTime.Now.AddDays(1):yyyy-MM-dd} [\d:]+: Your daily gift is ready to open!", back);
                    Assert.Matches($@"Scheduled \d+ for {DateTime.Now.AddDays(3):yyyy-MM-dd} [\d:]+: Your passengers miss you", back);
                    Assert.Matches($@"Scheduled \d+ for {DateTime.Now.AddDays(2):yyyy-MM-dd} [\d:]+: The next floors of the tower", back);
                }

                var store = JsonConvert.DeserializeObject<NotificationStore>(host.ReadSave("uns.ld"));
                // The store holds exactly three entries in this order, with ids 4, 5 and 6 after
                // the return's scheduling.
                Assert.Equal(new[] { "DailyBonus", "ComeBack", "TowerWaiting" }, store.Notifications.Select(n => n.Type));
                Assert.Equal(new[] { NotificationRepeatInterval.Day, NotificationRepeatInterval.Week, NotificationRepeatInterval.None }, store.Notifications.Select(n => n.Interval));
                Assert.Equal(new[] { "4", "5", "6" }, store.Notifications.Select(n => n.Id));
                // Every stat counts two sends, one per scheduling, and no opens.
                Assert.All(store.Stats.Values, stat => Assert.Equal((2, 0), (stat.TimesSent, stat.TimesOpened)));
                // The tag's value is stored as the text <null>.
                Assert.Equal("<null>", store.Tags["TutorialDone"]);
            }
        }

        [Fact]
        public void SettingsLanguageAndToolsAreSavedAndAppliedOnTheNextStart()
        {
            using (var host = new HostRun())
            {
                Seed(host, GoldMineNext);
                // Turns music off and left-handed mode on, and sets two sliders. It uses the tools
                // to unlock lifts and add coins, picks Swedish, and opens the privacy policy from
                // the credits.
                var first = host.Run("wait 4; tap SettingsButton; wait 2; tap MusicToggle; tap LeftHandToggle; " +
                                     "slide SpeedFactorSlider 1.5; slide EndlessFloorsSlider 7; tap UnlockLiftsButton; tap AddCoinsButton; tap LevelToggle; wait 10; " +
                                     "tap LanguageSelectionButton; wait 1; look; tap Swedish; tap PopupBackButton; wait 1; " +
                                     "tap CreditsButton; wait 1; tap PrivacyPolicyButton; tap PopupBackButton; wait 1; look");
                Assert.Contains("texts: English | Swedish", Look(first, 1));
                var settings = Look(first, 2);
                Assert.Contains("Session count: 1", settings);
                // Slider values are shown with two decimals; Floors 7.00 comes from the endless
                // floors slider.
                Assert.Contains("Speed Factor: 1.50 | Min interval 3.00 | Max interval 5.00 | Floors 7.00", settings);
                // Once lifts are unlocked, the tool button becomes LockLiftsButton.
                Assert.Contains("LockLiftsButton", settings);
                // The privacy link carries the selected language's path segment.
                Assert.Contains("Application.OpenURL https://valdaro.example.com/sv/privacy", first);
                Assert.Contains("\"UseLeftHandedMode\": true,\n  \"UseMusic\": false,\n  \"UseSfx\": true", host.ReadSave("settings.ld"));
                Assert.Contains("\"IgnoredStages\": [\n    \"Tutorial\"\n  ]", host.ReadSave("settings.ld"));
                // The start balance of 200, as restored by the reset below, plus 5000 from
                // AddCoinsButton.
                Assert.Contains("\"Balance\": 5200", host.ReadSave("ucs.ld"));
                // The unlocked lifts get an acquisition time in the profile.
                Assert.DoesNotContain("\"AquiredAt\": null", host.ReadSave("profile.ld"));

                // Second start: look at the menu, at settings, and at the reset confirmation,
                // which is then accepted.
                var second = host.Run("wait 4; look; tap SettingsButton; wait 2; look; tap ResetUserButton; wait 1; look; tap PopupSubmitButton; wait 2");
                // The language, the music and the left-handed HUD are as they were left; sound effects still play.
                Assert.Contains("Nybörjaren | Nybörjaren | Nybörjaren | En pålitlig första hiss.", Look(second, 1));
                Assert.Contains("Högsta våning", Look(second, 1));
                Assert.Contains("LeftHandToggle(on), MusicToggle(off), SfxToggle(on)", Look(second, 2));
                // Music stays off across the restart, so no music clip is played, while button
                // sounds still are.
                Assert.DoesNotContain("Music plays", second);
                Assert.Contains("plays ButtonTap", second);
                Assert.Contains("Återställ framsteg | Alla dina framsteg försvinner. Är du säker? | Återställ | Avbryt", Look(second, 3));
                Assert.Contains("Reseting user stats", second);
                // Reset: the coins are back to the starting balance.
                Assert.Contains("\"Balance\": 200,", host.ReadSave("ucs.ld"));
            }
        }

        [Fact]
        public void MenuAndStageMusicClipsAndStingersPlayUntilTheSettingsMuteThem()
        {
            using (var host = new HostRun())
            {
                Seed(host, GoldMineNext);
                var run = host.Run("wait 5; " + ToGoldMine + "; " + CompleteObjective + "; " +
                                   "tap PopupBackButton; tap HideObjectiveWindowButton; wait 2; tap PauseButton; wait 1; tap MusicToggle; tap SfxToggle; " +
                                   "tap BackButton; wait 4; key S down; wait 0.2; key S up; wait 6; " + CompleteObjective + "; wait 16; look");
                // Splitting on the SfxToggle tap separates the output before muting from the
                // output after it.
                var muted = run.Split("> tap SfxToggle");

                Assert.Contains("[Audio stand-in] Music plays MainMenuTheme (loop)", muted[0]);
                Assert.Contains("Source0 plays ButtonTap", muted[0]);
                Assert.Contains("plays GoldMineEnvironment (loop)", muted[0]);
                // Either of the two in-game themes may be picked.
                Assert.Matches(@"Music plays InGame(Two|Three) \(loop\)", muted[0]);
                Assert.Contains("plays ObjectiveCompleteBadgeAppear", muted[0]);
                // Music and sound effects off: the stage ends without a clip or stinger.
                Assert.Contains("HandleStageCompleted", muted[1]);
                Assert.DoesNotContain("[Audio stand-in]", muted[1]);
                Assert.Contains("\"UseMusic\": false,\n  \"UseSfx\": false", host.ReadSave("settings.ld"));
            }
        }

        [Fact]
        public void ProgressionResourceAndDesignEventsCarryTheGamesValues()
        {
            using (var host = new HostRun())
            {
                Seed(host, GoldMineNext);
                // Upgrades lift speed on the menu, enters Gold Mine and completes objective 1,
                // then quits from the pause menu with confirmation.
                var run = host.Run("wait 5; tap UpgradeSpeedButton; wait 2; " + ToGoldMine + "; " + CompleteObjective + "; " +
                                   "tap PopupBackButton; tap HideObjectiveWindowButton; wait 2; tap PauseButton; wait 1; tap MenuButton; wait 1; tap PopupSubmitButton; wait 3");

                Assert.Matches(@"SpendCoins_UpgradeLift \{Lift=Rookie, SpeedChange=1, CapacityChange=0, NewSpeedUpgrades=1, NewCapacityUpgrades=0, CoinsAmount=(\d+)", run);
                // The cost is read from the event, so the resource sink and the balance can be
                // checked against it.
                var cost = Regex.Match(run, @"SpendCoins_UpgradeLift \{[^}]*CoinsAmount=(\d+)").Groups[1].Value;
                Assert.Contains($"[GameAnalytics stand-in] Resource Sink {cost} Coin LiftSpeedUpgrade:Rookie", run);
                Assert.Contains("Progress {Stage=Gold Mine, Objective=1, WasSkipped=False, SkipCost=0, SessionCount=1}", run);
                Assert.Contains("[GameAnalytics stand-in] Progression Complete Gold Mine:1", run);
                // Quitting while on objective 2, after objective 1 was completed.
                Assert.Contains("Quit {Stage=Gold Mine, Objective=2, FromGameOver=False, SessionCount=1}", run);
                Assert.Contains("[GameAnalytics stand-in] Design Quit:Pause:Gold Mine:2", run);
                // For example, a cost of 50 leaves a balance of 150.
                Assert.Contains($"\"Balance\": {200 - int.Parse(cost)}", host.ReadSave("ucs.ld"));
            }
        }

        [Fact]
        public void BotPlaysTheStageByItselfAndTheTestLoopRunsItsScenario()
        {
            using (var host = new HostRun())
            {
                Seed(host, GoldMineNext);
                // VALDARO_BOT lets the bot play the stage, and VALDARO_TEST_LAB_SCENARIO runs
                // scenario 1.
                var settings = new Dictionary<string, string> { ["VALDARO_BOT"] = "1", ["VALDARO_TEST_LAB_SCENARIO"] = "1" };
                // After PlayButton the script only dismisses popups, 40 times at two-second
                // intervals.
                var run = host.Run("wait 5; tap StartGameButton; wait 1; tap TowermodeButton; wait 2; tap Gold Mine; wait 1; tap PlayButton; " +
                                   string.Concat(Enumerable.Repeat("wait 2; tap PopupBackButton; tap HideObjectiveWindowButton; ", 40)), settings);

                Assert.Contains("[Test Lab stand-in] Successfully ran the game play test", run);
                Assert.Contains("[Test Lab stand-in] Scenario 1 complete", run);
                // No key was held and no control pressed: the bot delivered the objective's passengers.
                Assert.DoesNotContain("> press", run);
                Assert.DoesNotContain("> key", run);
                Assert.Contains("Progress {Stage=Gold Mine, Objective=1, WasSkipped=False", run);
                Assert.Matches(@"Progression changed to [1-9]", run);
                // The saved highest floor is above 0, so the bot climbed.
                Assert.DoesNotContain("\"HighestFloor\": 0,", host.ReadSave("stats.ld"));
            }
        }
    }

    /// <summary>
    /// The rules the service jobs rest on, through the game's own classes.
    /// </summary>
    public class ServiceRulesTests : IClassFixture<DataFolder>
    {
        /// <summary>
        /// The DataFolder fixture is requested but not used in the body.
        /// </summary>
        public ServiceRulesTests(DataFolder folder)
        {
        }

        /// <summary>
        /// Registers the name Services on each call; build runs only when the scene loads, and its
        /// product is returned.
        /// </summary>
        private static T Build<T>(Func<T> build)
        {
            T built = default(T);
            SceneManager.RegisterScene("Services", () => built = build());
            SceneManager.LoadScene("Services");
            return built;
        }

        [Fact]
        public void LocalNotificationsAreScheduledOnlyOncePushIsAcceptedAtTheirDelayAndRepeat()
        {
            // The device's answer to the push permission prompt, as OneSignal reads it on start.
            LocalNotificationsHandler Start(int permission)
            {
                // Permission 1 leaves push denied and 2 accepts it, as the two calls below show.
                PlayerPrefs.SetInt("OneSignalStandIn.Permission", permission);
                var root = Build(() => new GameObject("Notifications"));
                root.AddComponent<OneSignalService>().InitializePush();
                return root.AddComponent<LocalNotificationsHandler>();
            }
            var payload = new Dictionary<string, string> { ["Id"] = "DailyBonus" };
            var service = NPBinding.NotificationService;
            // Clears earlier notifications so the counts below start from none.
            service.CancelAllLocalNotification();

            // Denied: nothing is scheduled and no id is handed back.
            Assert.Null(Start(1).ScheduleNotification("Daily gift", "Your gift is ready", TimeSpan.FromHours(24), NotificationRepeatInterval.Day, payload));
            // Scheduling did nothing while push was denied.
            Assert.Empty(service.ScheduledNotifications);

            var handler = Start(2);
            var before = DateTime.Now;
            var id = handler.ScheduleNotification("Daily gift", "Your gift is ready", TimeSpan.FromHours(24), NotificationRepeatInterval.Day, payload);
            // Exactly one notification exists, and it carries the id that was returned.
            var scheduled = Assert.Single(service.ScheduledNotifications);
            Assert.Equal(id, scheduled.GetNotificationID());
            Assert.Equal(eNotificationRepeatInterval.DAY, scheduled.RepeatInterval);
            // The fire date must fall between 24 hours after the call began, less one second, and
            // 24 hours after it returned.
            Assert.InRange(scheduled.FireDate, before.AddHours(24).AddSeconds(-1), DateTime.Now.AddHours(24));
            Assert.Equal("DailyBonus", scheduled.UserInfo["Id"]);
            Assert.Equal(("Daily gift", "Your gift is ready"), (scheduled.AndroidProperties.ContentTitle, scheduled.AlertBody));

            // Cancelling empties the service's scheduled list.
            handler.CancelAllNotifications();
            Assert.Empty(service.ScheduledNotifications);
        }
    }
}
