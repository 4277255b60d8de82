/*
 * Exposes the player's saved progress: records, tutorial and popup flags, checkpoint, unlocked
 * passengers, counters, ads flag and redeemed gifts, with queries for stage, passenger and pickup
 * status.
 */
using System.Collections.Generic;
using Valdaro.Core;

namespace Valdaro.User
{
    public interface IUserStats
    {
        float HighestEndlessScore { get; }
        int HighestFloor { get; }
        int HighestScore { get; }
        bool HasCompletedTutorial { get; }
        bool HasSeenCheckpointPopup { get; }
        bool HasSeenEndlessTutorialPopup { get; }
        bool HasSeenGameModesPopup { get; }
        string CheckpointStage { get; }
        /// <summary>
        /// Passenger types are kept as PassengerSetup values, but variations only as strings.
        /// </summary>
        List<PassengerSetup> UnlockedPassengerTypes { get; set; }
        List<string> UnlockedPassengerVariations { get; set; }
        int CurrentRestarts { get; }
        int CurrentPlayButtonPresses { get; }
        bool AdsDisabled { get; }
        bool HasNewRecord { get; }
        /// <summary>
        /// Nullable: no value means no tower-completed session is recorded.
        /// </summary>
        int? TowerCompletedSession { get; }
        List<string> RedeemedGifts { get; }
        
        bool HasPassengerUnlocked(PassengerSetup type);
        
        bool HasCompletedStage(Stage stage);
        
        bool HasUnlockedStage(Stage stage);

        bool HasSeenPickup(IPickup pickup);

        bool HasCompletedAllStages();
        void PowerUpUnlocked(PowerUp powerUp);
    }
}
