/*
 * Sends gameplay and economy events to Unity Analytics as custom events and to GameAnalytics, and
 * keeps crash-report user metadata up to date. InitializeGameAnalytics starts GameAnalytics,
 * caches the game and coin managers, and subscribes to their events and to screen changes. Each of
 * those handlers goes through SetMetaData, which first refreshes a shared set of base fields
 * (frame, balance, connectivity, record floor, stage session values) and then writes one key. Most
 * report methods send a custom event that carries SessionCount, plus a matching GameAnalytics
 * design, resource or progression event through a wrapper that does nothing when GameAnalytics
 * settings are missing. Errors and exceptions go to the Unity log and to Unity user reporting,
 * whose client is configured the first time it is needed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fox;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.User;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.CrashReportHandler;
using Debug = UnityEngine.Debug;
using GameAnalyticsSDK;
using Unity.Cloud.UserReporting;
using Unity.Cloud.UserReporting.Client;
using Unity.Cloud.UserReporting.Plugin;

namespace Valdaro.Services
{
    //Custom events have:
    //1 - Event name (500 different custom event names allowed)
    //2 - Extra string parameters (up to 20 unique parameter key names allowed)
    //3 - Up to 50 characters per event parameter value
    
    
    public class AnalyticsManager : Singleton<AnalyticsManager>
    {
        /// <summary>
        /// Assigned only in InitializeGameAnalytics, so the metadata methods depend on that call
        /// having run. Inside UpdateBaseMetaData a missing manager ends up in the catch block and
        /// is logged instead of thrown.
        /// </summary>
        private IGameManager _gameManager;
        private ICoinManager _coinManager;

        /// <summary>
        /// Key names used for crash report user metadata. The keys ending in Frame hold the frame
        /// count at which that game event last fired.
        /// </summary>
        private static class UserMetaData
        {
            public const string StageId = "StageId";
            public const string ObjectiveId = "ObjectiveId";
            public const string LiftId = "LiftId";
            public const string CurrentScreen = "CurrentScreen";
            public const string CurrentLoad = "CurrentLoad";
            public const string LoadedPassengers = "LoadedPassengers";
            public const string ElapsedTime = "ElapsedTime";
            public const string ConnectionStatus = "ConnectionStatus";
            public const string RemainingLives = "RemainingLives";
            public const string RemainingTime = "RemainingTime";
            public const string Frame = "Frame";
            public const string CoinBalance = "CoinBalance";
            public const string ColorSwapFrame = "ColorSwapFrame";
            public const string GameOverFrame = "GameOverFrame";
            public const string ObjectiveCompletedFrame = "ObjectiveCompletedFrame";
            public const string LastRecordFrame = "LastRecordFrame";
            public const string RecordFloor = "RecordFloor";
            public const string StageSessionState = "StageSessionState";
        }

        [UsedImplicitly]
        private void Start()
        {
            // Keeps this object across scene loads, so the event subscriptions and the init-time
            // coroutine survive scene changes.
            DontDestroyOnLoad(gameObject);
        }
        
        /// <summary>
        /// Each frame-marker handler passes no value, so SetMetaData stores the current frame count
        /// under its key. For example, a game over on frame 1200 sets GameOverFrame to "1200".
        /// </summary>
        public void InitializeGameAnalytics()
        {
            GameAnalytics.Initialize();
            _gameManager = this.GetGameManager();
            _gameManager.ObjectiveStarted += ObjectiveStarted;
            _gameManager.GameOver += data => { SetMetaData(UserMetaData.GameOverFrame);};
            _gameManager.ObjectiveCompleted += data => { SetMetaData(UserMetaData.ObjectiveCompletedFrame);};
            _gameManager.ProgressChanged += _ => { SetMetaData(UserMetaData.LastRecordFrame);};
            _gameManager.ColorSwapCompleted += () => { SetMetaData(UserMetaData.ColorSwapFrame);};
            // The screen and coin handlers pass a value, so their keys hold the new screen name or
            // the new balance instead of a frame number.
            this.GetScreenManager().ScreenChanged += (newScreen, wasBack) => { SetMetaData(UserMetaData.CurrentScreen, newScreen.Name);};
            _coinManager = this.GetCoinManager();
            _coinManager.BalanceChanged += data => { SetMetaData(UserMetaData.CoinBalance, data.NewBalance.ToString());};
        }

        /// <summary>
        /// Looks up the game manager on every read instead of using _gameManager, so report methods
        /// can use it before InitializeGameAnalytics has run.
        /// </summary>
        private int _sessionCount  { get { return this.GetGameManager().SessionCount; } }
        
        /// <summary>
        /// Refreshes the base fields first, then writes the key. A null rawData stores the frame
        /// string returned by the refresh.
        /// </summary>
        private void SetMetaData(string key, object rawData = null)
        {
            var frameString = UpdateBaseMetaData();
            var outputValue = rawData == null ? frameString : rawData.ToString();
            CrashReportHandler.SetUserMetadata(key, outputValue);
        }

        /// <summary>
        /// frameString is computed before the try block, so the frame is returned even when the
        /// refresh throws. Any exception is logged, and the metadata keys it did not reach keep
        /// their earlier values.
        /// </summary>
        private string UpdateBaseMetaData()
        {
            var frameString = Time.frameCount.ToString();
            try
            {  
                // Stage fields are written only while a stage session exists. Outside a stage,
                // those keys keep their last written values.
                if (_gameManager.StageSession != null)
                {
                    UpdateStageSessionMetaData(_gameManager.StageSession);
                }
                
                var connectionStatus = Application.internetReachability.ToString();
                CrashReportHandler.SetUserMetadata(UserMetaData.Frame, frameString);
                CrashReportHandler.SetUserMetadata(UserMetaData.CoinBalance, _coinManager.CurrentBalance.ToString());
                CrashReportHandler.SetUserMetadata(UserMetaData.ConnectionStatus, connectionStatus);
                CrashReportHandler.SetUserMetadata(UserMetaData.RecordFloor, _gameManager.RecordFloor.ToString());
            }
            catch (System.Exception e)
            {
                Debug.LogError($"Failed to update base user meta data: {e.Message}");
            }

            return frameString;
        }

        /// <summary>
        /// Writes the objective, stage and lift identifiers before refreshing the base fields. The
        /// code reads StageSession without a null check, so a stage session must exist when an
        /// objective starts.
        /// </summary>
        private void ObjectiveStarted(IObjectiveSession data)
        {
            CrashReportHandler.SetUserMetadata(UserMetaData.ObjectiveId, data.Objective.Id);
            CrashReportHandler.SetUserMetadata(UserMetaData.StageId, _gameManager.StageSession.Stage.Id);
            CrashReportHandler.SetUserMetadata(UserMetaData.LiftId, _gameManager.StageSession.Lift.Profile.Name);
            UpdateBaseMetaData();
        }

        private void UpdateStageSessionMetaData(IStageSession stageSession)
        {
            // Without a current objective the timing and state keys are left as they were.
            if (stageSession.CurrentObjective == null)
            {
                return;
            }
            
            var objectiveSession = stageSession.CurrentObjective;
            var elapsedTime = objectiveSession.ElapsedTime.ToString();
            // Lives and time are mutually exclusive. A timed stage reports remaining seconds and
            // "N/A" for lives, and an untimed stage reports lives and "N/A" for time.
            var remainingLives = stageSession.HasTimeLimit ? "N/A" : objectiveSession.RemainingLives.ToString();
            var remainingTime = stageSession.HasTimeLimit ? stageSession.RemainingTimeInSeconds.ToString() : "N/A";

            CrashReportHandler.SetUserMetadata(UserMetaData.ElapsedTime, elapsedTime);
            CrashReportHandler.SetUserMetadata(UserMetaData.RemainingLives, remainingLives);
            CrashReportHandler.SetUserMetadata(UserMetaData.RemainingTime, remainingTime);
            CrashReportHandler.SetUserMetadata(UserMetaData.StageSessionState, stageSession.State.ToString());
        }

        public void UpdateRunningSessionMetaData(IStageSession stageSession, int load, int maxLoad, IEnumerable<IPassenger> passengers)
        {
            // For example, load 3 with maxLoad 8 is stored as "3/8". The passengers are joined
            // into one comma-delimited string.
            var loadString = $"{load}/{maxLoad}";
            var passengersString = passengers.ToCommaDelimited();
            
            CrashReportHandler.SetUserMetadata(UserMetaData.CurrentLoad, loadString);
            CrashReportHandler.SetUserMetadata(UserMetaData.LoadedPassengers, passengersString);
            UpdateBaseMetaData();
        }

        /// <summary>
        /// Each wrapper method checks GameAnalytics.SettingsGA and drops the event when it is null
        /// instead of calling the SDK.
        /// </summary>
        private static class GameAnalyticsWrapper
        {
            public static void NewDesignEvent(string eventName)
            {
                if (GameAnalytics.SettingsGA != null)
                {
                    GameAnalytics.NewDesignEvent(eventName);
                }
            }
            
            public static void NewDesignEvent(string eventName, float eventValue)
            {
                if (GameAnalytics.SettingsGA != null)
                {
                    GameAnalytics.NewDesignEvent(eventName, eventValue);
                }
            }

            public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
            {
                if (GameAnalytics.SettingsGA != null)
                {
                    GameAnalytics.NewResourceEvent(flowType, currency, amount, itemType, itemId);
                }
            }

            public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02)
            {
                if (GameAnalytics.SettingsGA != null)
                {
                    GameAnalytics.NewProgressionEvent(progressionStatus, progression01, progression02);
                }
            }
        }

        /// <summary>
        /// A rewarded ad that gives coins is recorded as a coin source with item type "Reward" and
        /// item id "AdWatch".
        /// </summary>
        public void ReportAdWatchForCoins(int coinsAmount)
        {
            AnalyticsEvent.Custom("AdWatch_Coins", new Dictionary<string, object>
            {
                { "CoinsAmount", coinsAmount },
                { "SessionCount", _sessionCount },
            });

            GameAnalyticsWrapper.NewResourceEvent(GAResourceFlowType.Source, "Coin", coinsAmount, "Reward", "AdWatch");
        }

        public void ReportAdWatchToDoubleGift(int nonDoubledCoinsAmount, Stage stage = null)
        {
            // A null stage means the daily gift. The label is cut to 16 characters for the design
            // event, giving for example "AdWatch:DoubleGift:DailyGift" with the undoubled amount
            // as the value.
            var stageIdOrDaily = stage == null ? "DailyGift" : stage.Id;
            AnalyticsEvent.Custom("AdWatch_DoubleGift", new Dictionary<string, object>
            {
                { "Stage", stageIdOrDaily },
                { "InitialCoinsAmount", nonDoubledCoinsAmount },
                { "SessionCount", _sessionCount },
            });

            GameAnalyticsWrapper.NewDesignEvent($"AdWatch:DoubleGift:{TruncateString(stageIdOrDaily)}", nonDoubledCoinsAmount);
        }

        public void ReportWatchAdToPlayOn(Stage stage, Objective objective)
        {
            AnalyticsEvent.Custom("AdWatch_PlayOn", new Dictionary<string, object>
            {
                { "Stage", stage.Id },
                { "Objective", objective.Id },
                { "SessionCount", _sessionCount },
            });
            
            // The design event path is built from the stage and objective ids, each cut to 16
            // characters, e.g. "AdWatch:PlayOn:S1:O3".
            GameAnalyticsWrapper.NewDesignEvent($"AdWatch:PlayOn:{TruncateString(stage.Id)}:{TruncateString(objective.Id)}");
        }

        public void ReportCoinGiftClaim(int coinsAmount, Stage stage = null)
        {
            var stageIdOrDaily = stage == null ? "DailyGift" : stage.Id;
            AnalyticsEvent.Custom("CoinGift", new Dictionary<string, object>
            {
                { "Stage", stageIdOrDaily },
                { "CoinsAmount", coinsAmount },
                { "SessionCount", _sessionCount },
            });
            
            // The Unity event carries the stage id, but the GameAnalytics item id only tells
            // "DailyGift" (null stage) apart from "Gift".
            GameAnalyticsWrapper.NewResourceEvent(GAResourceFlowType.Source, "Coin", coinsAmount, "Reward", stage == null ? "DailyGift" : "Gift");
        }

        public void ReportCoinPickup(int coinsAmount, Stage stage, Objective objective)
        {
            // Only stage may be null, in which case it is reported as "DailyGift". objective is
            // dereferenced unconditionally.
            var stageIdOrDaily = stage == null ? "DailyGift" : stage.Id;
            AnalyticsEvent.Custom("CoinPickup", new Dictionary<string, object>
            {
                { "Stage", stageIdOrDaily },
                { "Objective", objective.Id },
                { "CoinsAmount", coinsAmount },
                { "SessionCount", _sessionCount },
            });
            
            GameAnalyticsWrapper.NewResourceEvent(GAResourceFlowType.Source, "Coin", coinsAmount, "Reward", "CoinPickup");
        }

        public void ReportCoinPurchase(int coinsAmount)
        {
            AnalyticsEvent.Custom("CoinPurchase", new Dictionary<string, object>
            {
                { "CoinsAmount", coinsAmount },
                { "SessionCount", _sessionCount },
            });
            
            // Bought coins are a coin source with item type "Purchase", unlike rewards, which use
            // "Reward".
            GameAnalyticsWrapper.NewResourceEvent(GAResourceFlowType.Source, "Coin", coinsAmount, "Purchase", "CoinPurchase");
        }

        public void ReportSpendCoinsToPlayOn(Stage stage, Objective objective, int coinsAmount)
        {
            AnalyticsEvent.Custom("SpendCoins_PlayOn", new Dictionary<string, object>
            {
                { "Stage", stage.Id },
                { "Objective", objective.Id },
                { "CoinsAmount", coinsAmount },
                { "SessionCount", _sessionCount },
            });
            
            // Coins spent to continue are a coin sink, the counterpart of the source events above.
            GameAnalyticsWrapper.NewResourceEvent(GAResourceFlowType.Sink, "Coin", coinsAmount, "Purchase", "PlayOn");
        }

        public void ReportLiftUpgrade(UserLift lift, int speedChange, int capacityChange, int coinsAmount)
        {
            var liftName = lift.Profile.SafeName;
            AnalyticsEvent.Custom("SpendCoins_UpgradeLift", new Dictionary<string, object>
            {
                { "Lift", liftName },
                { "SpeedChange", speedChange},
                { "CapacityChange", capacityChange},
                { "NewSpeedUpgrades", lift.SpeedUpgrades},
                { "NewCapacityUpgrades", lift.CapacityUpgrades},
                { "CoinsAmount", coinsAmount },
                { "SessionCount", _sessionCount },
            });
            
            // The item type is "LiftSpeedUpgrade" whenever speedChange is positive and
            // "LiftCapacityUpgrade" otherwise. For example, speedChange 0 and capacityChange 1
            // gives "LiftCapacityUpgrade". The lift name is cut to 16 characters for the item id.
            GameAnalyticsWrapper.NewResourceEvent(GAResourceFlowType.Sink, "Coin", coinsAmount,
                (speedChange > 0) ? "LiftSpeedUpgrade" : "LiftCapacityUpgrade", TruncateString(liftName));
        }
        
        public void ReportGameOver(ObjectiveFailedData data)
        {
            AnalyticsEvent.Custom("GameOver", new Dictionary<string, object>
            {
                { "Stage", data.Stage.Id },
                { "Objective", data.LevelName },
                { "Reason", data.Reason.ToString() },
                { "SessionCount", _sessionCount },
            });
            
            // A failure is a Fail progression keyed by stage id and LevelName, while completions
            // in ReportProgress use stage and objective ids.
            GameAnalyticsWrapper.NewProgressionEvent(GAProgressionStatus.Fail, data.Stage.Id, data.LevelName);
        }

        public void ReportQuit(bool fromGameOver, Stage stage, Objective objective)
        {
            AnalyticsEvent.Custom("Quit", new Dictionary<string, object>
            {
                { "Stage", stage.Id },
                { "Objective", objective.Id },
                { "FromGameOver", fromGameOver },
                { "SessionCount", _sessionCount },
            });
            
            // The path records where the quit came from. For example, fromGameOver true, stage
            // "S1" and objective "O2" give "Quit:GameOver:S1:O2", and a quit from pause gives
            // "Quit:Pause:S1:O2".
            GameAnalyticsWrapper.NewDesignEvent($"Quit:{ (fromGameOver ? "GameOver:" : "Pause:") }{(TruncateString(stage.Id))}:{(TruncateString(objective.Id))}");
        }
        
        public void ReportProgress(StageCompletedData data)
        {
            // Stage completion reuses the shared overload with the current objective's id, no skip
            // and zero cost.
            ReportProgress(data.StageSession.Stage.Id, data.StageSession.CurrentObjective.Id, false, 0);
        }
        
        public void ReportProgress(ObjectiveCompletedData data)
        {
            // Objective completion passes its skip flag and skip cost through. The objective id is
            // turned into a string for both back ends.
            ReportProgress(data.StageId, data.ObjectiveId.ToString(), data.WasSkipped, data.SkipCost);
        }

        /// <summary>
        /// Every completion sends a Complete progression. SkipCost is reported as 0 unless the
        /// objective was skipped, and a skip also records the cost as a coin sink named
        /// "LevelSkip".
        /// </summary>
        private void ReportProgress(string stageId, string objectiveId, bool wasSkipped, int skipCost)
        {
            AnalyticsEvent.Custom("Progress", new Dictionary<string, object>
            {
                { "Stage", stageId },
                { "Objective", objectiveId },
                { "WasSkipped", wasSkipped },
                { "SkipCost", wasSkipped ? skipCost : 0 },
                { "SessionCount", _sessionCount },
            });
            
            GameAnalyticsWrapper.NewProgressionEvent(GAProgressionStatus.Complete, stageId, objectiveId);
            if (wasSkipped == true)
            {
                GameAnalyticsWrapper.NewResourceEvent(GAResourceFlowType.Sink, "Coin", skipCost, "Purchase", "LevelSkip");
            }
        }

        public void ReportFacebookLike(int coinsAmount)
        {
            AnalyticsEvent.Custom("Social_FacebookLike", new Dictionary<string, object>
            {
                { "CoinsAmount", coinsAmount },
                { "SessionCount", _sessionCount },
            });
            
            // A social reward that gives coins, recorded as a coin source with item type "Reward".
            GameAnalyticsWrapper.NewResourceEvent(GAResourceFlowType.Source, "Coin", coinsAmount, "Reward", "FacebookLike");
        }

        public void ReportInstagramFollow(int coinsAmount)
        {
            AnalyticsEvent.Custom("Social_InstagramFollow", new Dictionary<string, object>
            {
                { "CoinsAmount", coinsAmount },
                { "SessionCount", _sessionCount },
            });
            
            // Same reward pattern as the previous method, with its own event name and item id.
            GameAnalyticsWrapper.NewResourceEvent(GAResourceFlowType.Source, "Coin", coinsAmount, "Reward", "InstagramFollow");
        }

        public void ReportAppRate(bool accepted)
        {
            AnalyticsEvent.Custom("Social_AppRate", new Dictionary<string, object>
            {
                { "Accepted", accepted },
                { "SessionCount", _sessionCount },
            });
            
            // Records acceptance as the last segment of the design event path, "Yes" or "No".
            GameAnalytics.NewDesignEvent(accepted ? "Social:AppRate:Yes" : "Social:AppRate:No");
        }

        public void ReportPassengerUnlockShare(string passengerNames)
        {
            AnalyticsEvent.Custom("Share_PassengerUnlock", new Dictionary<string, object>
            {
                { "PassengerNames", passengerNames },
                { "SessionCount", _sessionCount },
            });
            
            // The names arrive already joined into one string, and only its first 16 characters
            // reach the design event path.
            GameAnalyticsWrapper.NewDesignEvent($"Share:PassengerUnlock:{TruncateString(passengerNames)}");
        }

        public void ReportFloorRecordShare(int floor)
        {
            AnalyticsEvent.Custom("Share_FloorRecord", new Dictionary<string, object>
            {
                { "Floor", floor },
                { "SessionCount", _sessionCount },
            });
            // The floor reached is sent as the design event value, not as part of the path.
            GameAnalyticsWrapper.NewDesignEvent($"Share:FloorRecord", floor);
        }

        public void ReportEndGameShare()
        {
            AnalyticsEvent.Custom("Share_EndGame", new Dictionary<string, object>
            {
                { "SessionCount", _sessionCount },
            });
            
            GameAnalyticsWrapper.NewDesignEvent($"Share:Endgame");
        }
        
        /// <summary>
        /// Goes only to Unity Analytics and, unlike the other reports, carries no SessionCount.
        /// </summary>
        public void ReportObbDownload(string result)
        {
            AnalyticsEvent.Custom("Development_ObbDownload", new Dictionary<string, object>
            {
                { "Result", result},
            });
        }
        
        
        public void ReportFirstInitTime()
        {
            // The coroutine runs on this component, so it only progresses while this object is
            // active.
            StartCoroutine(DoReportFirstInitTime());
        }

        /// <summary>
        /// Always logs locally first. If no user reporting client exists, one is configured with
        /// default settings; if there is still none afterwards, the message stays in the log only.
        /// </summary>
        public void ReportError(string message)
        {
            Debug.LogError(message);
            
            if (UnityUserReporting.CurrentClient == null)
            {
                UnityUserReporting.Configure(new UserReportingClientConfiguration());
            }

            if (UnityUserReporting.CurrentClient == null)
            {
                return;
            }
            
            UnityUserReporting.CurrentClient.LogEvent(UserReportEventLevel.Error, message);
        }

        /// <summary>
        /// Same flow as ReportError, but the exception object itself is handed to the client.
        /// </summary>
        public void ReportException(System.Exception exception)
        {
            Debug.LogException(exception);
            
            if (UnityUserReporting.CurrentClient == null)
            {
                UnityUserReporting.Configure(new UserReportingClientConfiguration());
            }

            if (UnityUserReporting.CurrentClient == null)
            {
                return;
            }
            
            UnityUserReporting.CurrentClient.LogException(exception);
        }
        
        private IEnumerator DoReportFirstInitTime()
        {
            // The time is read before any waiting, so it measures seconds from startup to this
            // call, not to the report. For example, a call at 3.2 s reports Time 3.2 at least 45 s
            // later.
            var time = Time.realtimeSinceStartup;
            do
            {
                // Waits at least one 45-second step, then keeps waiting in 45-second steps until a
                // game manager can be found.
                yield return new WaitForSeconds(45f);
            } while (this.GetGameManager() == null);

            // Only the first session is reported, so later launches send nothing.
            if (_sessionCount == 1)
            {
                AnalyticsEvent.Custom("Development_InitTime", new Dictionary<string, object>
                {
                    { "Time", time },
                    { "SessionCount", _sessionCount },
                });
            }
        }
        
        /// <summary>
        /// Keeps at most the first 16 characters. A shorter string is returned whole, and a
        /// 20-character id loses its last 4 characters.
        /// </summary>
        private string TruncateString(string s)
        {
            return s.Substring(0, Mathf.Min(16, s.Length));
        }
    }
}
