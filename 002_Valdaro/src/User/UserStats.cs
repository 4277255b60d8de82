/*
 * Serializable player progress: best scores, tutorial and popup flags, and id lists of completed
 * and unlocked stages, seen pickups, redeemed gifts, unlocked power-ups and passengers. No
 * constructor sets the lists, so any of them may be null. Mutators create a list on first use and
 * add an item only when it is absent. Queries treat a null list as empty.
 */
using System;
using Valdaro.User;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Valdaro.Core;
using Valdaro.Core.Data;
using Valdaro.Core.ViewModels;

namespace Valdaro.User
{
    [Serializable]
    public class UserStats : IUserStats
    {
        public int HighestScore { get; set; }
        public float HighestEndlessScore { get; set; }
        public int HighestFloor { get; set; }
        public bool HasCompletedTutorial { get; set; }
        public bool HasSeenCheckpointPopup { get; set; }
        public bool HasSeenGameModesPopup { get; set; }
        public bool HasSeenEndlessTutorialPopup { get; set; }
        
        public List<PassengerSetup> UnlockedPassengerTypes { get; set; }
        public List<string> UnlockedPassengerVariations { get; set; }
        public List<string> CompletedStages { get; set; }
        public List<string> UnlockedStages { get; set; }
        public List<string> SeenPickups { get; set; }
        public List<string> RedeemedGifts { get; set; }
        public List<string> UnlockedPowerups { get; set; }
	    
        public int? TowerCompletedSession { get; set; }
        public string CheckpointStage { get; set; }
		
        public int CurrentRestarts { get; set; }
        public int CurrentPlayButtonPresses { get; set; }
        
        public bool AdsDisabled { get; set; }

        public bool HasNewRecord { get; set; }
		
        /// <summary>
        /// Completing the same stage twice still stores its id once.
        /// </summary>
        public void StageCompleted(Stage stage) {
            if (CompletedStages == null) {
                CompletedStages = new List<string>();
            }
            if (!CompletedStages.Contains(stage.Id)) {
                CompletedStages.Add(stage.Id);
            }
        }

        public void StageUnlocked(Stage stage) {
            if (UnlockedStages == null) {
                UnlockedStages = new List<string>();
            }
            if (!UnlockedStages.Contains(stage.Id)) {
                UnlockedStages.Add(stage.Id);
            }
        }

        /// <summary>
        /// Stores the pickup's GroupId, so seeing one pickup marks its whole group as seen.
        /// </summary>
        public void PickupSeen(IPickup pickup) {
            if (SeenPickups == null) {
                SeenPickups = new List<string>();
            }
            if (!SeenPickups.Contains(pickup.GroupId)) {
                SeenPickups.Add(pickup.GroupId);
            }
        }

        /// <summary>
        /// Returns only the setups that were newly added, matched with Equals. With {A} already
        /// unlocked, passing A and B adds B and returns [B]. Passing B twice adds and returns it
        /// once, because the second check sees the first addition.
        /// </summary>
        public List<PassengerSetup> UnlockPassengers(params PassengerSetup[] stagePassengersToUnlock) {
            if (UnlockedPassengerTypes == null) {
                UnlockedPassengerTypes = new List<PassengerSetup>();
            }
            var unlockedPassengers = new List<PassengerSetup>();
            foreach (var passengerSetup in stagePassengersToUnlock) {
                if (!UnlockedPassengerTypes.Any(p => p.Equals(passengerSetup))) {
                    UnlockedPassengerTypes.Add(passengerSetup);
                    unlockedPassengers.Add(passengerSetup);
                }
            }
            return unlockedPassengers;
        }
        
        /// <summary>
        /// Works like UnlockPassengers but for variation ids, returning only ids that were not
        /// already present.
        /// </summary>
        public List<string> UnlockPassengerVariations(params string[] stagePassengersToUnlock) {
            if (UnlockedPassengerVariations == null) {
                UnlockedPassengerVariations = new List<string>();
            }
            var unlockedPassengers = new List<string>();
            foreach (var passengerVariation in stagePassengersToUnlock) {
                if (!UnlockedPassengerVariations.Any(p => p.Equals(passengerVariation))) {
                    UnlockedPassengerVariations.Add(passengerVariation);
                    unlockedPassengers.Add(passengerVariation);
                }
            }
            return unlockedPassengers;
        }
        
        /// <summary>
        /// Removes the first stored match for each argument and returns the argument objects that
        /// matched. A null list returns an empty result.
        /// </summary>
        public List<PassengerSetup> LockPassengers(params PassengerSetup[] stagePassengersToUnlock) {
            var unlockedPassengers = new List<PassengerSetup>();
            if (UnlockedPassengerTypes == null) {
                return unlockedPassengers;
            }
            foreach (var passengerSetup in stagePassengersToUnlock) {
                var existing = UnlockedPassengerTypes.FirstOrDefault(p => p.Equals(passengerSetup));
                if (existing != null) {
                    UnlockedPassengerTypes.Remove(existing);
                    unlockedPassengers.Add(passengerSetup);
                }
            }
            return unlockedPassengers;
        }

        public bool HasPassengerUnlocked(PassengerSetup type) {
            return UnlockedPassengerTypes != null && UnlockedPassengerTypes.Any(p => p.Equals(type));
        }

        public bool HasCompletedStage(Stage stage) {
            return CompletedStages != null && CompletedStages.Contains(stage.Id);
        }

        public bool HasUnlockedStage(Stage stage) {
            return UnlockedStages != null && UnlockedStages.Contains(stage.Id);
        }

        public bool HasSeenPickup(IPickup pickup) {
            return SeenPickups != null && SeenPickups.Contains(pickup.GroupId);
        }

        /// <summary>
        /// True once every tower stage is among the completed stages.
        /// </summary>
        public bool HasCompletedAllStages() {
            // When the bypass flag is set, this returns true even if no stage has been recorded.
            if (ContentManager.GameConstants.BypassHasCompletedAllStages)
            {
                return true;
            }
            
            if (CompletedStages == null) {
                return false;
            }
            // With a non-null list and no tower stages, All returns true.
            return ContentManager.Stages.TowerStages.All(s => CompletedStages.Contains(s.Id));
        }

        /// <summary>
        /// The id is stored once, but the type switch runs on every call. A power-up gift treats
        /// GiftName as the power-up id. Other gift types get no further step.
        /// </summary>
        public void GiftRedeemed(IGiftView gift) {
            if (RedeemedGifts == null) {
                RedeemedGifts = new List<string>();
            }
            if (!RedeemedGifts.Contains(gift.Id)) {
                RedeemedGifts.Add(gift.Id);
            }
            switch (gift.Type) {
                case GiftType.PowerUp:
                    PowerUpUnlocked(ContentManager.PowerUps.GetItemById(gift.GiftName));
                    break;
            }
        }

        /// <summary>
        /// Repeated unlocks store the id only once.
        /// </summary>
        public void PowerUpUnlocked(PowerUp powerUp) {
            if (UnlockedPowerups == null) {
                UnlockedPowerups = new List<string>();
            }
            if (!UnlockedPowerups.Contains(powerUp.Id)) {
                UnlockedPowerups.Add(powerUp.Id);
            }
        }
    }
}
