/*
 * Exposes the game's central state and actions: the current stage session, lift, camera, user
 * profile, stats and settings. It takes move and pause input and handles revives, purchases,
 * upgrades, unlocks and debug actions. Its events announce stage, objective, passenger, lift
 * docking, pickup and gift steps, so listeners follow the game without polling it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Valdaro.Core;
using Valdaro.Core.ViewModels;
using Valdaro.Gameplay;
using Valdaro.UI;
using Valdaro.User;
using Valdaro.Visuals;
using UnityEngine;

namespace Valdaro.Services
{
    public interface IGameManager
    {
        LiftProfile CurrentLiftProfile { get; }
        float CurrentThrustLevel { get; }
        bool IsLeftHanded { get; }
        float CurrentSpeed { get; }
        GameCamera GameCamera { get; }
        int RecordFloor { get; }
        int StageOrder { get; }
        IUserSettings Settings { get; }
        IUserStats UserStats { get; }
        Rect GameBounds { get; }
        bool IsReady { get; }
        MoveInput CurrentInput { get; }
        ILift CurrentLift { get; }
        IStageSession StageSession { get; }
        IValdaroSession Session { get; }
        bool UseReleaseSecurity { get; }
        List<UserLift> OwnedLifts { get; }
        List<UserLift> AvailableLifts { get; }
        IUserProfile Profile { get; }
        string VersionInfo { get; }
        StageLibrary EditorLib { get; }
        Stage LastBuiltStage { get; set; }
        int SessionCount { get; }
        ILiftProfile DefaultLift { get; }
        int EndlessScore { get; }
        IEnumerable<IUserPowerUp> OwnedPowerUps { get; }
        string LastPlayedStage { get; }
        
        /// <summary>
        /// SettingsChanged carries an IUserSettings, the same type UpdateSettings accepts;
        /// IUserSettings.HasChanges can compare two of them.
        /// </summary>
        event Action<IUserSettings> SettingsChanged;
        event Action<ObjectiveFailedData> GameOver;
        event Action<ObjectiveLoadedData> ObjectiveLoaded;
        event Action<StageLoadedData> StageLoaded;
        event Action<ObjectiveCompletedData> ObjectiveCompleted;
        event Action<StageCompletedData> StageCompleted;
        event Action<StageOutroCompletedData> StageOutroCompleted;
        event Action<PassengerSavedData> PassengersSaved;
        event Action<IPassenger> PassengerDied;
        event Action<PausedData> Paused;
        event Action UnPaused;
        event Action<IStageSession> SessionRevived;
        event Action<ValdaroSession, bool> SessionDestroyed;
        event Action<IStageSession, float> SessionUpdate;
        /// <summary>
        /// The four lift events share the (ILift, ILevel) signature, for docking started, docked,
        /// docking aborted and undocked.
        /// </summary>
        event Action<ILift, ILevel> LiftDocked;
        event Action<ILift, ILevel> LiftUndocked;
        event Action<ILift, ILevel> LiftDockingStarted;
        event Action<ILift, ILevel> LiftDockingAborted;
        event Action<IUserStats> ProgressChanged;
        event Action<PassengerSpawnedData> PassengerSpawned;
        /// <summary>
        /// PickupConfirmed has the same (IPickup, PickupEventData) signature as
        /// IPickupItem.PickupCollected.
        /// </summary>
        event Action<IPickup, PickupEventData> PickupConfirmed;
        event Action<IPickup> NewPickupSpawned;
        event Action<IStageSession> SessionRestarted;
        event Action<IObjectiveSession, Stage> ObjectiveBuildStarted;
        event Action EndOfLevelGiftCollected;
        event Action NewHighestFloorAchieved;
        event Action<IGift, GiftPickupEventData> GiftClaimed;
        event Action<IValdaroSession, Stage> VisualResetNeeded;
        event Action<IObjectiveSession> ObjectiveStarted;
        event Action ColorSwapCompleted;

        /// <summary>
        /// Spawns a new gift box in the game.
        /// </summary>
        void SpawnGiftBox();

        /// <summary>
        /// RequestUpMove, RequestDownMove and ResetMove take no arguments, so the direction depends
        /// only on which one is called.
        /// </summary>
        void RequestDownMove();
        void RequestUpMove();
        void ResetMove();
        void StartNextObjective(Stage stage = null);
        /// <summary>
        /// Pause, UnPause and Resume are three separate calls; usePausePanel defaults to true.
        /// </summary>
        void Pause(bool usePausePanel = true);
        void UnPause();
        void Resume();
        void PauseCountdown(float time);
        void ResetToFirstStage(Stage startStage = null);
        void SetCurrentLift(ILiftProfile newLift, bool saveProfile);
        void UpdateSettings(IUserSettings newSettings);
        void ResumeToNextStage();
        void ResetUserStats();
        void Restart();
        /// <summary>
        /// Takes a ReviveMethod, the type IReviveData.Method reports, and returns a success flag.
        /// </summary>
        bool TryRevive(ReviveMethod method);
        FileInfo GetFilePath(string fileName);
        bool TryUpgradeLiftSpeed();
        bool TryUpgradeLiftCapacity();
        bool TrySaveCheckpoint(Stage stage);
        bool TrySkipObjective(Objective obj);
        bool TrySpinPriceWheel();
        /// <summary>
        /// Both offer methods take a chance given in percent, defaulting to 100f.
        /// </summary>
        bool TryShowPrizeWheelOffer(float chanceInPercentage = 100f);
        bool TryShowAdButtonOffer(float chanceInPercentage = 100f);
        void TriggerHapticFeedback();
        /// <summary>
        /// This overload takes an explicit iOS haptic feedback type; the other takes none.
        /// </summary>
        void TriggerHapticFeedback(iOSHapticFeedback.iOSFeedbackType feedbackType);
        bool TryUnlockLift(ILiftProfile profile);
        /// <summary>
        /// The result arrives through the callback, with the lift profile and a bool, not through a
        /// return value.
        /// </summary>
        void BuyLiftForMoney(ILiftProfile liftProfile, Action<ILiftProfile, bool> callback);
        void UnlockAllLifts();
        void LockAllLifts();
        void EnableDebug();
        void UnlockPassenger(PassengerSetup passenger);
        void LockPassenger(PassengerSetup passenger);
        void AddDebugCoins(int coins);
        void SendAllLogs(bool forceSend = true);
        
        /// <summary>
        /// Triggers the Claiming of the gift in the session
        /// </summary>
        void CollectGift();
        
        void SaveProfile();
        ILiftProfile GetActualLiftToClaim(IGift gift);
        void SkipTutorial();
        void SkipObjective();
        void DisableAds();
        void ResetHasNewFloorRecord();
        /// <summary>
        /// These four methods are named after the counters IUserStats exposes as
        /// CurrentPlayButtonPresses and CurrentRestarts.
        /// </summary>
        void UpdatePlayButtonPressesStats();
        void UpdateRestartStats();
        void ResetRestartStats();
        void ResetPlayButtonPressesStats();
        /// <summary>
        /// The three Confirm…PopupSeen methods match IUserStats.HasSeenCheckpointPopup,
        /// HasSeenGameModesPopup and HasSeenEndlessTutorialPopup by name.
        /// </summary>
        void ConfirmCheckpointPopupSeen();
        void ConfirmGameModesPopupSeen();
        void ConfirmEndlessTutorialPopupSeen();
        /// <summary>
        /// GetUserPowerup returns the IUserPowerUp for a power-up, with RemainingUsages and
        /// IsDepleted, while ConsumePowerUp returns an IInGamePowerUp instead.
        /// </summary>
        IUserPowerUp GetUserPowerup(IPowerUp powerUp);
        IInGamePowerUp ConsumePowerUp(IPowerUp powerUp);
        /// <summary>
        /// isPending has the meaning of the same flag on IStageVisualsHandler.SetupBuiltObjective:
        /// the objective is still fading in.
        /// </summary>
        void BuildObjective(IStageSession session, IObjectiveSession objSession, bool isPending);
        /// <summary>
        /// Takes the placed IPickupItem rather than its IPickup data.
        /// </summary>
        void EnsureRemovedFromLists(IPickupItem pickupItem);
        void PrepareForNextStage();
        void QuitCurrentGame();
    }
}
