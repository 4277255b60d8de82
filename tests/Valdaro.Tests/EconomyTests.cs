/*
 * Two ways of testing the coin economy share this file. EconomyTests gives each test a fresh
 * HostRun seeded past the tutorial, drives it with scripted commands (wait, tap, press, look), and
 * checks the printed run and the save files it leaves. EconomyRulesTests boots one game for the
 * whole class, guarded by the static data path, and then calls its managers and Game helpers
 * directly. Its tests share that game's balance, lifts and screens, so they take values from the
 * live game rather than assuming them. Each of them ends by clearing store products marked paid
 * and the data-path setting.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Fox;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Valdaro.Core;
using Valdaro.Host;
using Valdaro.Services;
using Xunit;

namespace Valdaro.Tests
{
    /// <summary>
    /// Coins, the coin store, lifts, the daily gift and the prize wheel through the host, on a save past the
    /// tutorial (200 initial coins; lift 1: capacity 2 of 4, speed 3 of 5; raising a lift to level n costs
    /// CostPer...Upgrade[n]: 3: 40, 4: 80, 5: 120).
    /// </summary>
    public class EconomyTests
    {
        /// <summary>
        /// Only stats.ld is written before the first run, so the game skips the tutorial and every
        /// other save starts from its defaults, which gives the 200 coins the class comment counts
        /// on.
        /// </summary>
        private static HostRun Seeded()
        {
            var host = new HostRun();
            host.WriteSave("stats.ld", "{\"HasCompletedTutorial\": true}");
            return host;
        }

        [Fact]
        public void CoinsStartAtTheInitialBalanceArePaidForUpgradesAndKeptAcrossStarts()
        {
            using (var host = Seeded())
            {
                var run = host.Run("wait 8; look; tap UpgradeCapacityButton; wait 1; tap UpgradeSpeedButton; wait 1; tap UpgradeSpeedButton; wait 2; look");
                // Costs 40 and 80, then the tally; 120 for the third is more than the 80 left: the store opens.
                Assert.Contains("| 40 | 80 | 200 |", run);
                Assert.Contains("> look\nscreens: CoinStorePanel", run);
                // 200 - 40 for capacity 3 - 80 for speed 4 leaves 80; the refused third upgrade
                // takes nothing.
                Assert.Equal(80, (int)host.Save("ucs.ld")["Balance"]);

                // A second run on the same host reads the same saves: capacity now costs 80 (level
                // 4), speed 120 (level 5), and the balance is still 80.
                Assert.Contains("| 80 | 120 | 80 |", host.Run("wait 8; look"));
            }
        }

        [Fact]
        public void CoinStoreSellsNothingUnpaidAndGivesTheAdAndLikeBonusesOnce()
        {
            using (var host = Seeded())
            {
                var run = host.Run("wait 8; tap CoinStoreButton; wait 2; tap BuySmallButton; wait 2; tap WatchAdButton; wait 3; " +
                                  "tap WatchAdButton; wait 3; tap FacebookLikeButton; wait 3; tap FacebookLikeButton; wait 3");
                // The host run never marks the product paid, so the small pack adds no coins.
                Assert.Contains("Purchase of com.calteren.valdaro.coins500 unpaid", run);
                var store = host.Save("ucs.ld");
                // Each bonus is counted once although its button is tapped twice: the ad gives 40
                // and the like gives 50.
                Assert.Equal(200 + 40 + 50, (int)store["Balance"]);
                Assert.Equal(40, (int)store["AdsBonus"]["BalanceChange"]);
                Assert.Equal(50, (int)store["FacebookLikeBonus"]["BalanceChange"]);
            }
        }

        [Fact]
        public void LiftIsUpgradedTheMenuShowsAgainAndRemoveAdsIsOffered()
        {
            using (var host = Seeded())
            {
                var menu = host.Run("wait 8; tap UpgradeSpeedButton; wait 1; tap CoinStoreButton; wait 2; tap BackButton; wait 2; look");
                Assert.DoesNotContain("[Exception]", menu);
                Assert.Contains("screens: SelectionPanel", menu);
                var lift = host.Save("profile.ld")["Lifts"].First(l => (string)l["LiftId"] == "1");
                // Only the speed tap lands; opening the store and going back adds no capacity
                // upgrade.
                Assert.Equal((1, 0), ((int)lift["SpeedUpgrades"], (int)lift["CapacityUpgrades"]));

                var offer = host.Run("wait 8; tap NoAdsButton; wait 1; tap PopupBackButton; wait 1; " +
                                    "tap SettingsButton; wait 2; tap ResetIapButton; wait 2");
                Assert.Contains("[screen] SelectionPanel, SaveCheckpointInfoPopup", offer);
                // A restore with nothing paid succeeds but must not turn ads off.
                Assert.Contains("Restore succeeded", offer);
                Assert.DoesNotContain("\"AdsDisabled\": true", host.ReadSave("stats.ld"));
            }
        }

        [Fact]
        public void DailyGiftIsClaimedDoubledOnceAndTheWheelSpinsForItsCost()
        {
            using (var host = Seeded())
            {
                var run = host.Run("wait 8; tap CoinGiftButton; wait 2; tap DailyGiftButton; wait 2; tap DoubleCoinsButton; wait 3; " +
                                  "tap ClaimGiftButton; wait 3; tap DailyGiftButton; wait 2; tap SpinWheelButton; wait 2; " +
                                  "press SpinButton; wait 14; look; tap ClaimGiftButton; wait 3; look");
                // The claim is taken doubled, so the saved change is 100.
                Assert.Equal(100, (int)host.Save("ucs.ld")["LastDailyBonus"]["BalanceChange"]);
                // The wheel stopped on one prize: its coins, or else the Grand lift (slot 3) and no coins.
                var prize = Regex.Match(run, @"\[PrizeWheelPanel\]\n  texts: (\d+) ");
                var lift = host.Save("profile.ld")["Lifts"].First(l => (string)l["LiftId"] == "5");
                // NotEqual makes the two cases exclusive: a coin prize leaves lift 5 unacquired,
                // and a missing coin text means lift 5 was given.
                Assert.NotEqual(prize.Success, lift["AquiredAt"].Type != JTokenType.Null);
                // Start 200, plus the 100-coin gift, minus 100 for the spin, plus the prize's
                // coins if any.
                Assert.Equal(200 + 100 - 100 + (prize.Success ? int.Parse(prize.Groups[1].Value) : 0), (int)host.Save("ucs.ld")["Balance"]);
                // Only the output after the last look is checked, so the gift panel is what shows
                // once the prize is claimed.
                Assert.Contains("screens: GiftPanel", run.Split("> look").Last());
            }
        }
    }

    /// <summary>
    /// The rules under the coin jobs, in the game as the host boots it in this process: here, and only here, a
    /// test's own call marks a store product paid.
    /// </summary>
    public class EconomyRulesTests : IDisposable
    {
        /// <summary>
        /// Static because xUnit makes a new instance for each test; the null check lets only the
        /// first constructor write the saves and boot, and the rest reuse that game.
        /// </summary>
        private static string _dataPath;

        public EconomyRulesTests()
        {
            if (_dataPath == null)
            {
                _dataPath = Path.Combine(Path.GetTempPath(), "valdaro-economy-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Path.Combine(_dataPath, "Debug"));
                File.WriteAllText(Path.Combine(_dataPath, "Debug", "stats.ld"), "{\"HasCompletedTutorial\": true}");
                // Lift 2 is the tutorial's gift: owned here, so the row holds two owned lifts before the locked ones.
                File.WriteAllText(Path.Combine(_dataPath, "Debug", "profile.ld"), "{\"SelectedLiftId\": \"1\", \"Lifts\": [" +
                    "{\"LiftId\": \"1\", \"AquiredAt\": \"2020-01-01T00:00:00Z\"}, {\"LiftId\": \"2\", \"AquiredAt\": \"2020-01-01T00:00:00Z\"}]}");
                // This is set before Boot so the game reads the seeded saves from the temporary
                // folder.
                Environment.SetEnvironmentVariable("VALDARO_DATA_PATH", _dataPath);
                Game.Boot();
                Game.Wait(8);
            }
            // It is set again for every test because Dispose clears it after each one.
            Environment.SetEnvironmentVariable("VALDARO_DATA_PATH", _dataPath);
        }

        public void Dispose()
        {
            // Without this, a product marked paid in one test would buy for free in a later one.
            StandInStoreController.ClearPaid();
            Environment.SetEnvironmentVariable("VALDARO_DATA_PATH", null);
        }

        private static CoinManager Coins => Singleton<CoinManager>.Instance;

        /// <summary>A save once the pool-thread writes have caught up with what the test expects of it.</summary>
        private static JObject Saved(string name, Func<JObject, bool> caughtUp)
        {
            var path = Path.Combine(_dataPath, "Debug", name);
            // If the write never catches up within 10 seconds, the last read is returned anyway,
            // and the caller's assertion then fails on the stale value.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            JObject saved;
            do
            {
                Fields.WaitForFile(path);
                saved = JObject.Parse(File.ReadAllText(path));
            }
            while (!caughtUp(saved) && DateTime.UtcNow < deadline);
            return saved;
        }

        [Fact]
        public void PaidCoinPackCreditsItsCoinsOnce()
        {
            // The balance is read live because earlier tests in the class may have changed it.
            var before = Coins.CurrentBalance;
            var pack = ContentManager.GameConstants.GetCoinsForGroup(CoinPurchaseGroup.Small);
            Assert.True(Game.Tap("CoinStoreButton"));
            Game.Wait(2);

            // The product is marked paid before the tap so that the purchase the tap starts is
            // settled as paid.
            StandInStoreController.MarkPaid(pack.StoreId);
            Assert.True(Game.Tap("BuySmallButton"));
            Game.Wait(2);
            Assert.Equal(before + pack.Coins, Coins.CurrentBalance);
            Assert.Equal(before + pack.Coins, (int)Saved("ucs.ld", save => (int)save["Balance"] == before + pack.Coins)["Balance"]);
            // Going back leaves the store closed for whichever test runs next.
            Assert.True(Game.Tap("BackButton"));
            Game.Wait(2);
        }

        /// <summary>A finger drags the lift row one lift to the left and lets go.</summary>
        private static void SwipeToNextLift()
        {
            Input.mousePosition = new Vector3(540f, 960f, 0f);
            Input.SetMouseButton(0, true);
            Game.Wait(Game.FrameStep);
            for (var frame = 0; frame < 5; frame++)
            {
                // Five steps of 20 make a drag of 100 units to the left, held across frames so it
                // reads as a swipe rather than a tap.
                Input.mousePosition += new Vector3(-20f, 0f, 0f);
                Game.Wait(Game.FrameStep);
            }
            Input.SetMouseButton(0, false);
            Game.Wait(3);
        }

        [Fact]
        public void SwipedOwnedLiftBecomesCurrentAndAnUnpaidLockedLiftStaysLocked()
        {
            var game = Singleton<GameManager>.Instance;
            Game.Wait(1);
            SwipeToNextLift();
            // Lift 2 is owned in the seeded profile, so the swipe makes it current and saves it as
            // selected.
            Assert.Equal("2", game.CurrentLiftProfile.Id);
            Assert.Equal("2", (string)Saved("profile.ld", save => (string)save["SelectedLiftId"] == "2")["SelectedLiftId"]);

            SwipeToNextLift();
            Assert.True(Game.Tap("BuyButton"));
            Game.Wait(3);
            // With nothing marked paid, Buy leaves lift 3 locked, lift 2 current, and the Buy
            // button still shown.
            Assert.False(game.Profile.Lifts.Single(l => l.LiftId == "3").IsOwned);
            Assert.Equal("2", game.CurrentLiftProfile.Id);
            Assert.Contains("BuyButton", Game.Look());
        }

        [Fact]
        public void CostBeyondTheBalanceIsRefusedAndUpgradesChargeTheirTableCost()
        {
            var game = Singleton<GameManager>.Instance;
            var lift = game.Profile.CurrentLiftData;
            var costs = ContentManager.Lifts.Constants.CostPerCapacityUpgrade;
            var balance = Coins.CurrentBalance;

            // Asking one coin more than the balance fails and takes nothing.
            Assert.False(Coins.TryConsumeCost(balance + 1));
            Assert.Equal(balance, Coins.CurrentBalance);

            // The cost is indexed by the target level. For example, with capacity 2 the cost is
            // costs[3] = 40, so the balance is brought to 39, one short.
            Coins.AddBalance(costs[lift.TotalCapacity + 1] - balance - 1, BalanceChangeReason.DebugCoins);
            var capacity = lift.TotalCapacity;
            Assert.False(game.TryUpgradeLiftCapacity());
            Assert.Equal(capacity, lift.TotalCapacity);

            Coins.AddBalance(1, BalanceChangeReason.DebugCoins);
            Assert.True(game.TryUpgradeLiftCapacity());
            // Topped up to exactly the cost, the upgrade succeeds and leaves a balance of 0.
            Assert.Equal((capacity + 1, 0), (lift.TotalCapacity, Coins.CurrentBalance));
        }

        [Fact]
        public void DailyBonusWaitsTheIntervalAndAnAdOfferDoesNotStartIt()
        {
            Assert.True(Coins.HasBonusToClaim);
            Coins.ClaimAdOffer(false);
            // Claiming an ad offer does not use up the daily bonus.
            Assert.True(Coins.HasBonusToClaim);

            Coins.ClaimDailyBonus(true);
            Assert.False(Coins.HasBonusToClaim);
            // The range leaves room for the time that passes between the claim and the read.
            Assert.InRange(Coins.TimeTillNextBonus.Value.TotalHours, 23.99, 24);

            // A store whose last daily bonus was claimed the given number of hours ago.
            CoinStore Claimed(double hoursAgo) => JsonConvert.DeserializeObject<CoinStore>(
                "{\"Balance\": 0, \"LastDailyBonus\": {\"TimeStamp\": \"" + DateTime.UtcNow.AddHours(-hoursAgo).ToString("o") + "\"}}");
            // Half an hour inside the interval counts as given; half an hour past it does not.
            Assert.True(Claimed(ContentManager.GameConstants.HoursBetweenBonuses - 0.5).HasGivenDailyBonus);
            Assert.False(Claimed(ContentManager.GameConstants.HoursBetweenBonuses + 0.5).HasGivenDailyBonus);
        }
    }
}
