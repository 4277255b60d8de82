using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Valdaro.Core;
using Valdaro.Gameplay;
using Xunit;
using static Valdaro.Tests.HostRun;

namespace Valdaro.Tests
{
    /// <summary>
    /// Playing a stage as the player starts it: the tutorial, a tower stage, its completion, pausing, pickups
    /// and power-ups.
    /// </summary>
    public class PlayTests
    {
        /// <summary>A player who finished the tutorial (its lift 2 chosen) and saw the game modes and the pickups.</summary>
        private const string AfterTutorial = @"{ ""HasCompletedTutorial"": true, ""HasSeenGameModesPopup"": true, ""CheckpointStage"": ""Gold Mine"",
            ""CompletedStages"": [""Tutorial""], ""UnlockedStages"": [""Tutorial"", ""Gold Mine""],
            ""UnlockedPassengerTypes"": [{""ColorId"": ""Blue"", ""TypeId"": ""Normal""}, {""ColorId"": ""Green"", ""TypeId"": ""Normal""}],
            ""UnlockedPassengerVariations"": [""Normal""], ""SeenPickups"": [""Coins"", ""ColorSwap"", ""GiftBox"", ""Inverted"", ""Lives"", ""Speed"", ""Time""] }";

        private const string TutorialLift = @"{ ""SelectedLiftId"": ""2"", ""Lifts"": [{""LiftId"": ""1"", ""AquiredAt"": ""2020-01-01T00:00:00Z""},
            {""LiftId"": ""2"", ""AquiredAt"": ""2020-01-01T00:00:00Z""}] }";

        /// <summary>The Miner (lift 3, four places) chosen: sweeping the floors keeps up with Gold Mine's passengers.</summary>
        private const string MinerLift = @"{ ""SelectedLiftId"": ""3"", ""Lifts"": [{""LiftId"": ""1"", ""AquiredAt"": ""2020-01-01T00:00:00Z""},
            {""LiftId"": ""2"", ""AquiredAt"": ""2020-01-01T00:00:00Z""}, {""LiftId"": ""3"", ""AquiredAt"": ""2020-01-01T00:00:00Z""}] }";

        private const string ToGoldMine = "tap StartGameButton; wait 2; tap PopupBackButton; wait 2; tap TowermodeButton; wait 3; tap Gold Mine; wait 1; tap PlayButton; ";

        /// <summary>Settings' development switch that lets the desktop keys (arrows, S) play.</summary>
        private const string DebugKeys = "tap SettingsButton; wait 2; tap EnableObjectiveCompleteButton; tap BackButton; wait 2; ";

        private static void Seed(HostRun host, string stats, string profile = TutorialLift)
        {
            host.WriteSave("stats.ld", stats);
            host.WriteSave("profile.ld", profile);
        }

        /// <summary>The lift ridden up floor by floor and back down, again and again, with the HUD's controls; after
        /// each move a popup the game put up is closed and the extra taps are made.</summary>
        private static string Sweep(int floors, int cycles, string extra = "")
        {
            var up = "press UpButton; wait 0.7; release UpButton; wait 2.5; tap PopupBackButton; " + extra;
            var down = "press DownButton; wait 0.3; release DownButton; wait 2.5; tap PopupBackButton; " + extra;
            var script = new StringBuilder();
            for (var cycle = 0; cycle < cycles; cycle++)
            {
                script.Append(string.Concat(Enumerable.Repeat(up, floors)));
                script.Append(string.Concat(Enumerable.Repeat(down, floors)));
            }
            return script.ToString();
        }

        [Fact]
        public void TutorialIsPlayedThroughItsStepsAndEndsAtTheMenu()
        {
            using (var host = new HostRun())
            {
                var first = host.Run("wait 18; look; tap PopupBackButton; wait 2; " +
                                     Sweep(3, 16, "tap SummaryBlueButton; tap SummaryGreenButton; tapworld 0 3; tap ClaimGiftButton; ") +
                                     "wait 6; tap MenuButton; wait 6; tap MenuButton; wait 3; look");

                Assert.Contains("screens: HUDPanel, TutorialPopup", Look(first, 1));
                // Each objective's first passenger reaching the lift opens that step's popup.
                Assert.Equal(3, Regex.Matches(first, @"\[screen\] HUDPanel, TutorialPopup").Count);
                foreach (var objective in new[] { 1, 2, 3 })
                    Assert.Contains("Progression Complete Tutorial:" + objective, first);
                Assert.Contains("[screen] ProgressPanel", first);
                Assert.Contains("[screen] PassengerUnlockPanel", first);
                Assert.Contains("screens: SelectionPanel", Look(first, 2));
                Assert.True((bool)host.Save("stats.ld")["HasCompletedTutorial"]);
                // The tutorial's gift is lift 2, chosen at once.
                Assert.Equal("2", (string)host.Save("profile.ld")["SelectedLiftId"]);
            }
        }

        [Fact]
        public void ThreeFingersAtStartSkipTheTutorial()
        {
            using (var host = new HostRun())
            {
                var skipped = host.Run("touch 3; wait 3; touch 0; wait 3");
                Assert.DoesNotContain("[Exception]", skipped);
                var stats = host.Save("stats.ld");
                Assert.True((bool)stats["HasCompletedTutorial"]);
                Assert.Equal("Gold Mine", (string)stats["CheckpointStage"]);
                Assert.Equal("2", (string)host.Save("profile.ld")["SelectedLiftId"]);
            }
        }

        [Fact]
        public void TowerStageIsPlayedWithButtonsAndKeysUntilANewFloorRecordShows()
        {
            using (var host = new HostRun())
            {
                Seed(host, AfterTutorial.Replace(@"""HasSeenGameModesPopup"": true", @"""HasSeenGameModesPopup"": false"), MinerLift);
                var run = host.Run("wait 8; " + DebugKeys + "tap StartGameButton; wait 2; look; tap PopupBackButton; wait 2; " +
                                   "tap TowermodeButton; wait 3; tap Gold Mine; wait 1; tap PlayButton; wait 12; " +
                                   "key UpArrow down; wait 0.7; key UpArrow up; wait 2.5; key DownArrow down; wait 0.3; key DownArrow up; wait 2.5; " +
                                   Sweep(3, 5) + "tap BackButton; wait 150; look");

                Assert.Contains("screens: SelectionPanel, GameModesIntroPopup", Look(run, 1));
                Assert.Contains("[screen] TowerStageSelectionPanel, HUDPanel", run);
                // The arrow keys took the lift up a floor, where it docked.
                var keys = run.Split("> key UpArrow up")[1].Split("> key DownArrow down")[0];
                Assert.Contains("[Haptics stand-in] Impact", keys);
                Assert.Contains("Progression Complete Gold Mine:1", run);
                Assert.Matches(@"Progression changed to \d+", run);
                // Passengers left waiting lose their patience and die until the lives are gone; the floors
                // reached are a new record (the tenth floor is announced at once).
                Assert.Contains("HandleGameOver", run);
                Assert.Contains("[screen] NewFloorRecordPanel", run);
                var stats = host.Save("stats.ld");
                Assert.True((bool)stats["HasSeenGameModesPopup"]);
                Assert.True((int)stats["HighestFloor"] > 0);
                var coins = Regex.Matches(run, @"CoinPickup \{Stage=Gold Mine, Objective=\d, CoinsAmount=(\d+)").Sum(m => int.Parse(m.Groups[1].Value));
                Assert.Equal(200 + coins, (int)host.Save("ucs.ld")["Balance"]);
            }
        }

        [Fact]
        public void CompletedStageGoesThroughProgressUnlockAndResultsToTheNextStage()
        {
            using (var host = new HostRun())
            {
                // The Miner, Gold Mine's gift, is owned already: the gift gives its coins instead.
                Seed(host, AfterTutorial, MinerLift);
                var objective = "tap PopupBackButton; wait 4; key S down; key S up; wait 16; ";
                var run = host.Run("wait 8; " + DebugKeys + ToGoldMine + "wait 16; " + string.Concat(Enumerable.Repeat(objective, 3)) +
                                   "look; press UpButton; wait 4; release UpButton; wait 1; tapworld 0 3; wait 5; look; tap ClaimGiftButton; wait 5; tap SaveCheckpointButton; wait 10; " +
                                   "look; tap PopupBackButton; wait 2; tap MenuButton; wait 3; look; tap ResumeGameButton; wait 8; look");

                Assert.Contains("HandleStageCompleted", run);
                Assert.Contains("Progression Complete Gold Mine:3", run);
                Assert.Contains("Your score:", Look(run, 1));
                // The lift flew up into the gift; a tap opened it.
                Assert.Contains("100 Coins", Look(run, 2));
                Assert.Contains("ClaimGiftButton, DoubleCoinsButton", Look(run, 2));
                Assert.Contains("[screen] ProgressPanel", run);
                Assert.Contains("screens: PassengerUnlockPanel, BioPopup", Look(run, 3));
                Assert.Contains("screens: StageCompletedPanel", Look(run, 4));
                Assert.Contains("ResumeGameButton", Look(run, 4));
                Assert.Contains("screens: HUDPanel", Look(run, 5));
                Assert.Contains("Subway", Look(run, 5));

                var stats = host.Save("stats.ld");
                Assert.Contains("Gold Mine", stats["CompletedStages"].Select(s => (string)s));
                // ProgressPanel's save button saved the checkpoint at the stage that comes next, after its ad.
                Assert.Contains("rewardedVideo finished", run.Split("> tap SaveCheckpointButton")[1].Split("> look")[0]);
                Assert.Equal("Subway", (string)stats["CheckpointStage"]);
                Assert.True((int)stats["HighestScore"] > 0);
                Assert.Equal(300, (int)host.Save("ucs.ld")["Balance"]);
            }
        }

        [Fact]
        public void PauseHoldsTheClockResumesAfterTheCountdownAndQuitsOnlyWhenConfirmed()
        {
            using (var host = new HostRun())
            {
                // Subway's first objective runs against the clock.
                Seed(host, AfterTutorial.Replace(@"""Gold Mine""]", @"""Gold Mine"", ""Subway""]"));
                var run = host.Run("wait 8; tap StartGameButton; wait 2; tap TowermodeButton; wait 3; tap Subway; wait 1; tap PlayButton; wait 14; " +
                                   "look; tap PauseButton; wait 6; look; tap BackButton; wait 0.5; look; wait 4; look; wait 5; look; " +
                                   "tap PauseButton; wait 2; tap MenuButton; wait 1; look; key Escape down; wait 0.1; key Escape up; wait 5; " +
                                   "tap PauseButton; wait 2; tap MenuButton; wait 1; tap PopupSubmitButton; wait 3; look");

                string Texts(int look) => Regex.Match(Look(run, look), "texts: (.*)").Groups[1].Value.TrimEnd();
                int Clock(int look) => int.Parse(Texts(look).Split(" | ")[0], CultureInfo.InvariantCulture);
                Assert.Contains("screens: PausePanel", Look(run, 2));
                // Back from the pause counts down 3, 2, 1 before play goes on; the clock stood still meanwhile.
                Assert.EndsWith("| 3", Texts(3));
                Assert.InRange(Clock(1) - Clock(4), 0, 3);
                Assert.InRange(Clock(4) - Clock(5), 4, 6);
                Assert.Contains("Are you sure you want to quit this run? | Quit | Cancel", Look(run, 6));
                // The back key on the question cancels it: the run goes on.
                Assert.DoesNotContain("QuitCurrentGame", run.Split("> key Escape down")[1].Split("> tap PopupSubmitButton")[0]);
                Assert.Contains("QuitCurrentGame", run);
                Assert.Contains("screens: SelectionPanel", Look(run, 7));
            }
        }

        [Fact]
        public void PickupsPowerUpsAndSkipsTakeEffectInPlay()
        {
            using (var host = new HostRun())
            {
                // Gold Mine was completed before, so its objectives can be skipped; two Freezes are owned.
                Seed(host, AfterTutorial.Replace(@"""CompletedStages"": [""Tutorial""]", @"""CompletedStages"": [""Tutorial"", ""Gold Mine""]")
                        .Replace(@"""SeenPickups"": [""Coins"", ""ColorSwap"", ""GiftBox"", ""Inverted"", ""Lives"", ""Speed"", ""Time""]", @"""SeenPickups"": []"),
                    TutorialLift.Replace(@"""Lifts""", @"""PowerUps"": [{""PowerUpId"": ""Freeze"", ""RemainingUsages"": 2}], ""Lifts"""));
                // An objective of a stage played before can be skipped for coins from its window.
                var skipped = host.Run("wait 8; " + ToGoldMine + "wait 4; tap SkipObjectiveButton; wait 3; look");
                Assert.Contains("WasSkipped=True, SkipCost=3", skipped);
                Assert.Contains("2/3", Look(skipped, 1));
                Assert.Equal(197, (int)host.Save("ucs.ld")["Balance"]);

                var run = host.Run("wait 8; " + ToGoldMine + "wait 12; tap PopupBackButton; tap FreezeButton; wait 1; look; tapworld -1.5 2.9; wait 1; tapworld -1.5 2.9; wait 0.5; " + Sweep(3, 6));
                Assert.Contains("Tap a floor to freeze its passengers' patience.", Look(run, 1));
                Assert.Contains("plays PowerUpFreezeFreeze", run.Split("> tapworld -1.5 2.9")[1]);
                // A second tap on the frozen floor ends the freeze before its 3 s are up.
                Assert.Contains("plays PowerUpFreezeUnfreeze", run.Split("> tapworld -1.5 2.9")[2].Split("> press")[0]);
                Assert.Equal(1, (int)host.Save("profile.ld")["PowerUps"][0]["RemainingUsages"]);
                // A pickup seen for the first time is explained in a popup; the lift took some in passing.
                Assert.Contains("[screen] HUDPanel, PickupPopup", run);
                Assert.Matches(@"Picked up: \w+", run);
                var coins = Regex.Matches(run, @"CoinPickup \{Stage=Gold Mine, Objective=\d, CoinsAmount=(\d+)").Sum(m => int.Parse(m.Groups[1].Value));
                Assert.Equal(197 + coins, (int)host.Save("ucs.ld")["Balance"]);
            }
        }
    }
    /// <summary>
    /// The rules under play, through the game's own classes: docking unloads by colour, boarding reserves room by
    /// weight, lives carry through a stage and run out, the clock runs out, and the score adds its bonuses.
    /// </summary>
    public class PlayRulesTests
    {
        private static readonly PassengerProfile Blue = new PassengerProfile().With("_id", "Blue").With("_baseColor", new Color(0f, 0f, 1f, 1f));
        private static readonly PassengerProfile Green = new PassengerProfile().With("_id", "Green").With("_baseColor", Color.green);
        private static readonly PassengerProfile Red = new PassengerProfile().With("_id", "Red").With("_baseColor", Color.red);

        private static PassengerType Type(string id, int weight, bool exitsAnywhere = false) =>
            new PassengerType().With("_id", id).With("_weight", weight).With("_willExitAnywhere", exitsAnywhere);

        private static IPassenger Passenger(IPassengerProfile profile, IPassengerType type, float waited = 0f, bool ready = false) =>
            Fake.Of<IPassenger>(("Profile", profile), ("Type", type), ("ElapsedWaitTime", waited), ("IsReadyToBoard", ready));

        /// <summary>An object of the game's class as the game holds it mid-play: only the given fields set.</summary>
        private static T Bare<T>(params (string Field, object Value)[] fields)
        {
            var target = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
            foreach (var (field, value) in fields)
                target.With(field.StartsWith("_") ? field : "<" + field + ">k__BackingField", value);
            return target;
        }

        private static ObjectiveSession ObjectiveWith(int lives, int maxTime = 0)
        {
            var objective = new Objective { MaximumDeathCount = lives, MaxTime = maxTime };
            var attempt = new ObjectiveSessionData(null, objective);
            return Bare<ObjectiveSession>(("Objective", objective), ("_activeSession", attempt),
                ("_sessions", new List<ObjectiveSessionData> { attempt }), ("Levels", new List<ILevel>()));
        }

        [Fact]
        public void DockingLetsRidersOffAtTheirColourAndOffersTheLongestWaitingOnBoard()
        {
            var waitedLong = Passenger(Green, Type("Normal", 1), 5f, true);
            var waitedShort = Passenger(Green, Type("Normal", 1), 2f, true);
            var stillWalking = Passenger(Green, Type("Normal", 1), 9f);
            IPlatform Platform(IColorProfile colour, bool left, params IPassenger[] waiting) => Fake.Of<IPlatform>(("ColorProfile", colour),
                ("IsLeftSide", left), ("Passengers", waiting.ToList()), ("HasColorPresent", (Func<object[], object>)(a => colour.Equals(a[0]))));
            var blueSide = Platform(Blue, true, waitedShort, stillWalking, waitedLong);
            var neutralSide = Platform(new NeutralPlatformColor(), false);
            var level = new Level(null, blueSide, neutralSide, 7);

            var blueRider = Passenger(Blue, Type("Heavy", 2));
            var greenRider = Passenger(Green, Type("Normal", 1));
            var confusedRider = Passenger(Red, Type("Confused", 1, true));
            IDictionary<IPlatform, List<IPassenger>> unloaded = null;
            IPassenger[] offered = null;
            var lift = Fake.Of<ILift>(("Passengers", new List<IPassenger> { blueRider, greenRider, confusedRider }),
                ("Unload", (Func<object[], object>)(a => unloaded = (IDictionary<IPlatform, List<IPassenger>>)a[0])),
                ("TryLoadPassengers", (Func<object[], object>)(a => offered = (IPassenger[])a[0])));

            var arrivers = level.Dock(lift).ToList();

            Assert.Equal(new[] { blueRider }, unloaded[blueSide].Where(p => p != confusedRider));
            Assert.DoesNotContain(unloaded[neutralSide], p => p != confusedRider);
            // A rider whose colour has no platform on this floor but who will get off anywhere does, on one side.
            Assert.Single(unloaded.Values, v => v.Contains(confusedRider));
            Assert.Equal(2, arrivers.Count);
            Assert.Contains(blueRider, arrivers);
            Assert.Contains(confusedRider, arrivers);
            Assert.Equal(new[] { waitedLong, waitedShort }, offered);
        }

        [Fact]
        public void BoardingReservesRoomByWeightAndTurnsAwayWhoDoesNotFitOrRidesAlone()
        {
            var stage = Fake.Of<IStageSession>(("ElapsedTime", 100f), ("LiftConstants", new LiftConstants()), ("CurrentObjective", Fake.Of<IObjectiveSession>()));
            Lift LiftWith(params IPassenger[] riders)
            {
                var session = new LiftSession(new LiftConstants(), null, stage);
                session.Passengers.AddRange(riders);
                // Capacity 3 and one capacity upgrade: four units of weight.
                return Bare<Lift>(("Profile", Fake.Of<ILiftProfile>(("Capacity", 3))), ("_upgrades", new Valdaro.User.UserLift("3") { CapacityUpgrades = 1 }),
                    ("_liftSession", session), ("_stageSession", stage));
            }
            void Board(Lift lift, params IPassenger[] waiting)
            {
                var routine = (System.Collections.IEnumerator)typeof(Lift).GetMethod("LoadPassengersAsync", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(lift, new object[] { waiting });
                while (routine.MoveNext())
                {
                }
            }
            string Calls(IPassenger passenger) => string.Join(",", Fake.CallsOf(passenger).Where(c => c.EndsWith("Boarding")));

            var heavy = Passenger(Green, Type("Heavy", 2));
            var large = Passenger(Green, Type("Large", 3));
            var first = Passenger(Blue, Type("Normal", 1));
            var second = Passenger(Blue, Type("Normal", 1));
            var lift = LiftWith(Passenger(Red, Type("Normal", 1)));
            Board(lift, heavy, large, first, second);

            // Three units free: the heavy one (2) and one normal (1) get their places, the rest are turned away. The
            // lift left the floor before they got in, so the places are handed back.
            Assert.Equal("PrepareForBoarding,AbortBoarding", Calls(heavy));
            Assert.Equal("UnsuccessfulBoarding", Calls(large));
            Assert.Equal("PrepareForBoarding,AbortBoarding", Calls(first));
            Assert.Equal("UnsuccessfulBoarding", Calls(second));
            Assert.Equal((0, 1), (lift.LiftSession.ReservedLoad, lift.CurrentLoad));

            // A rider who only rides with its own kind keeps the others out.
            var loner = new PassengerProfile().With("_id", "Yellow").With("_baseColor", Color.yellow).With("_onlyRidesWithSameProfile", true);
            var sameKind = Passenger(loner, Type("Normal", 1));
            var otherKind = Passenger(Blue, Type("Normal", 1));
            Board(LiftWith(Passenger(loner, Type("Normal", 1))), otherKind, sameKind);
            Assert.Equal("RefusedBoarding", Calls(otherKind));
            Assert.Equal("PrepareForBoarding,AbortBoarding", Calls(sameKind));
        }

        [Fact]
        public void LivesCarryIntoTheStagesNextObjectiveAndTheLastDeathEndsThem()
        {
            var first = ObjectiveWith(3);
            var next = ObjectiveWith(3);
            var stage = Bare<StageSession>(("ObjectiveSessions", new List<ObjectiveSession> { first, next }), ("_currentSession", first),
                ("PendingObjective", next));
            first.Activate(3);
            first.PassengerDied(null);

            Assert.Same(next, stage.SetupNextObjective(false, null));
            Assert.Equal(2, next.RemainingLives);
            next.PassengerDied(null);
            next.PassengerDied(null);
            // GameManager ends the run on a life-limited objective with no lives left.
            Assert.True(next.Objective.HasLifeLimit && next.RemainingLives <= 0);

            // A lives pickup tops up, never past the objective's maximum.
            var topped = ObjectiveWith(3);
            topped.Activate(5);
            Assert.Equal(3, topped.RemainingLives);
        }

        [Fact]
        public void ClockRunsOutOnlyWhileCountingAndScoreAddsFloorTimeDeliveryAndSurvivalBonuses()
        {
            var objective = ObjectiveWith(3, 20);
            var constants = ScriptableObject.CreateInstance<GameConstants>().With("_scoreBonuses", new GameConstants.ScoreBonusValues());
            var stage = Bare<StageSession>(("ObjectiveSessions", new List<ObjectiveSession> { objective }), ("_currentSession", objective),
                ("_state", SessionState.Running), ("_remainingTime", 20f), ("_stage", new Stage()), ("Lift", Fake.Of<ILift>()),
                ("SpeedChanges", new List<SpeedChange>()), ("_speedChangeBuffer", new List<SpeedChange>()), ("Constants", constants));
            var depleted = 0;
            stage.TimeDepleted += () => depleted++;

            // While the countdown is held (a pickup's time flying in), only the stage clock moves.
            stage.Refresh(5f, false);
            Assert.Equal((20f, 5f, 0), (stage.RemainingTimeInSeconds, stage.ElapsedTime, depleted));
            stage.Refresh(17.4f, true);
            Assert.Equal(0, depleted);

            // Two delivered on floor 9, one of them confused (it counts for the floor, not as delivered), one died.
            stage.ConfirmArrivers(new[] { Passenger(Blue, Type("Normal", 1)), Fake.Of<IPassenger>(("IsConfused", true)) }, Fake.Of<ILevel>(("LevelInTower", 9)));
            stage.ConfirmArrivers(new[] { Passenger(Green, Type("Normal", 1)) }, Fake.Of<ILevel>(("LevelInTower", 4)));
            objective.PassengerDied(null);
            // Floor 9 x 1000 + 1000 - 22 whole seconds; 3 seconds left (2.6 rounded); 2 x 250; one death -250.
            Assert.Equal((9 * 1000 + 1000 - 22, 3, 500, -250), (stage.FloorBonus, stage.TimeBonus, stage.DeliveredPassengersBonus, stage.DeadPassengersBonus));
            Assert.Equal(9978 + 3 + 500 - 250, stage.Score);
            Assert.Equal(1000, Bare<StageSession>(("ObjectiveSessions", new List<ObjectiveSession> { ObjectiveWith(3) }), ("Constants", constants)).DeadPassengersBonus);

            stage.Refresh(3f, true);
            Assert.Equal((0f, 1), (stage.RemainingTimeInSeconds, depleted));
        }

        /// <summary>An interface of the game answered from a table of member values; calls are recorded.</summary>
        public class Fake : DispatchProxy
        {
            private readonly Dictionary<string, object> _members = new Dictionary<string, object>();
            private readonly List<string> _calls = new List<string>();

            public static T Of<T>(params (string Member, object Value)[] members)
            {
                var fake = DispatchProxy.Create<T, Fake>();
                foreach (var (member, value) in members)
                    ((Fake)(object)fake)._members[member] = value;
                return fake;
            }

            public static List<string> CallsOf(object fake) => ((Fake)fake)._calls;

            protected override object Invoke(MethodInfo method, object[] args)
            {
                _calls.Add(method.Name);
                var name = method.Name.StartsWith("get_") ? method.Name.Substring(4) : method.Name;
                if (_members.TryGetValue(name, out var value))
                    return value is Func<object[], object> call ? call(args) : value;
                if (method.ReturnType == typeof(bool) && name == "Equals")
                    return ReferenceEquals(this, args[0]);
                return method.ReturnType != typeof(void) && method.ReturnType.IsValueType ? Activator.CreateInstance(method.ReturnType) : null;
            }
        }
    }
}
