/*
 * Keeps a player's saved state: session counters, lift ownership and upgrades, received gifts,
 * power-up stock and a linked Facebook id. Newtonsoft.Json reads and writes it, and [JsonProperty]
 * lets the private setters round-trip. The lift, gift and power-up records store only ids and
 * timestamps. Each one looks up its content definition from ContentManager on first use and caches
 * it. The selected lift is kept as an id, and CurrentLift and CurrentLiftData cache lookups that
 * only UpdateLiftProfile clears. AddDefaultLifts builds the lift list from content lifts with a
 * positive Order, and UpdateLifts brings a saved list in line with the current content.
 */
using System;
using System.Linq;
using Valdaro.Core;
using Valdaro.Core.Data;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace Valdaro.User {
    public class UserProfile: IUserProfile {

        public int SessionCount { get; set; }
        public int AppSessionCount { get; set; }
        public DateTime LastSeenAt { get; set; }

        [JsonProperty]
        public string SelectedLiftId { get; private set; }
        
        [JsonProperty]
        public List<UserLift> Lifts { get; private set;}
        
        [JsonProperty]
        public List<UserPowerUp> PowerUps { get; private set;}
        
        [JsonProperty]
        public List<ReceivedGift> Gifts { get; private set; }
        
        [JsonProperty]
        public string ConnectedFacebookId { get; private set; }

        /// <summary>
        /// Reading this writes "1" into SelectedLiftId when nothing is selected, so a getter call
        /// changes saved state. The resolved profile stays cached until UpdateLiftProfile clears
        /// it.
        /// </summary>
        [JsonIgnore]
        public LiftProfile CurrentLift {
            get {
                if (SelectedLiftId == null) {
                    SelectedLiftId = "1";
                }
                return _currentLift ?? (_currentLift = ContentManager.Lifts.GetItemById(SelectedLiftId));
            }
        }
        
        /// <summary>
        /// Returns null when Lifts has no entry for the selected id. A null result is not cached,
        /// so every read repeats the search until an entry appears.
        /// </summary>
        [JsonIgnore]
        public UserLift CurrentLiftData {
            get {
                if (SelectedLiftId == null) {
                    SelectedLiftId = "1";
                }
                return _currentLiftData ?? (_currentLiftData = Lifts.FirstOrDefault(l => l.LiftId == SelectedLiftId));
            }
        }
        
        private LiftProfile _currentLift;
        private UserLift _currentLiftData;

        [JsonIgnore]
        public bool HasAnyLifts {
            get {
                return Lifts.Any();
            }
        }

        [JsonIgnore]
        public bool HasUnconfirmedGifts {
            get {
                return UnconfirmedGifts.Any();
            }
        }
        
        [JsonIgnore]
        public IEnumerable<ReceivedGift> UnconfirmedGifts {
            get {
                return Gifts.Where(g => !g.IsConfirmed);
            }
        }
        
        [JsonIgnore]
        public bool IsFacebookConnected {
            get {
                return !string.IsNullOrEmpty(ConnectedFacebookId);
            }
        }

        public UserProfile() {
            Lifts = new List<UserLift>();
            Gifts = new List<ReceivedGift>();
            PowerUps = new List<UserPowerUp>();
            LastSeenAt = DateTime.UtcNow;
        }

        /// <summary>
        /// Having an entry is not enough: the entry also needs an acquisition timestamp, so lifts
        /// added by AddDefaultLifts or UpdateLifts count as unowned until Aquire is called.
        /// </summary>
        public bool OwnsLift(LiftProfile lift) {
            var userLift = Lifts.FirstOrDefault(l => l.LiftId == lift.Id);
            return userLift != null && userLift.IsOwned;
        }

        /// <summary>
        /// The other power-up methods match on PowerUpId, but this one compares resolved content
        /// objects with ==. For interface-typed operands that is reference equality, so it matches
        /// only the same instance that ContentManager.PowerUps returned.
        /// </summary>
        public IUserPowerUp GetPowerUp(IPowerUp powerUp)
        {
            return PowerUps.FirstOrDefault(p => p.PowerUp == powerUp);
        }

        /// <summary>
        /// Logs an error and does nothing when the profile has no entry. UnlockLift, by contrast,
        /// dereferences the lookup result directly.
        /// </summary>
        public void AcquireLift(ILiftProfile profile) {
            var lift = GetLift(profile);
            if (lift == null) {
                Debug.LogError("Failed to find lift when trying to aquire it: " + profile.Name);
                return;
            }
            lift.Aquire();
        }

        private UserLift GetLift(ILiftProfile profile)
        {
            return GetLift(profile.Id);
        }

        /// <summary>
        /// Clears both caches so the next read of CurrentLift or CurrentLiftData resolves the new
        /// id. It does not check that the lift is owned or that Lifts has an entry for it.
        /// </summary>
        public void UpdateLiftProfile(ILiftProfile newProfile) {
            SelectedLiftId = newProfile.Id;
            _currentLift = null;
            _currentLiftData = null;
        }

        /// <summary>
        /// Returns false only when the selected lift has no entry. The deltas are added without
        /// checking CanUpgradeSpeed or CanUpgradeCapacity. For example, speed 1 and capacity 0 on
        /// an entry with 2 speed upgrades leaves 3 speed upgrades.
        /// </summary>
        public bool TryUpgradeLift(int speedUpgrade, int capacityUpgrade) {
            if (CurrentLiftData == null) {
                return false;
            }

            CurrentLiftData.CapacityUpgrades += capacityUpgrade;
            CurrentLiftData.SpeedUpgrades += speedUpgrade;
            return true;
        }

        /// <summary>
        /// ResetLifts replaces every entry, so all earlier upgrades and acquisition times are lost.
        /// The IsOwned check keeps the timestamps that AddDefaultLifts has just set.
        /// </summary>
        public void AddAllLifts() {
            ResetLifts();
            foreach (var lift in Lifts) {
                if (!lift.IsOwned) {
                    lift.Aquire();
                }
            }
        }

        /// <summary>
        /// AddDefaultLifts ends with UpdateLiftProfile, which drops the cached CurrentLiftData that
        /// still points at a removed entry.
        /// </summary>
        public void ResetLifts() {
            Lifts.Clear();
            AddDefaultLifts();
        }

        /// <summary>
        /// Only content lifts with Order above zero are added, sorted by Order. The first content
        /// lift with Order above zero becomes the selected lift.
        /// </summary>
        public void AddDefaultLifts() {
            // Appends rather than replaces. Calling this without clearing first gives duplicate
            // ids, and GetLift then returns the earliest one.
            Lifts.AddRange(
                ContentManager.Lifts
                    .Where(l => l.Order > 0)
                    .OrderBy(l => l.Order)
                    .Select(l => new UserLift(l.Id))
            );
            // First throws InvalidOperationException when no content lift has a positive Order.
            var profile = GetLift(ContentManager.Lifts.First(l => l.Order > 0).Id);
            // In unlock-all mode the selected lift is not acquired on its own. If its id is in
            // LockedLifts, it ends up selected but unowned.
            if (ContentManager.GameConstants.StartValues.UnlockAllLifts) {
                foreach (var lift in Lifts.Where(lift => !ContentManager.GameConstants.StartValues.LockedLifts.Contains(lift.LiftId))) {
                    lift.Aquire();
                }
            }
            else {
                profile.Aquire();
            }
            UpdateLiftProfile(profile.Profile);
        }

        /// <summary>
        /// Keeps existing entries with their upgrades and ownership, appends content lifts it has
        /// not seen, and drops entries whose id is not a positive-Order content lift. It then sorts
        /// everything by Order.
        /// </summary>
        public void UpdateLifts() {
            var actualLifts = ContentManager.Lifts.Where(l => l.Order > 0).OrderBy(l => l.Order)
            .Select(l => new UserLift(l.Id)).ToList();
            // ToDictionary throws ArgumentException if two positive-Order content lifts share an
            // id.
            var liftOrders = ContentManager.Lifts.Where(l => l.Order > 0)
            .ToDictionary(l => l.Id, l => l.Order);
            
            var actualIds = actualLifts.Select(l => l.LiftId).ToList();

            // Add missing lifts
            foreach (var lift in actualLifts) {
                if (Lifts.All(l => l.LiftId != lift.LiftId)) {
                    Debug.Log("Adding new found lift to user profile: " + lift.LiftId);
                    Lifts.Add(lift);
                }
            }
            
            // Remove old lifts
            foreach (var lift in Lifts.Where(l => !liftOrders.ContainsKey(l.LiftId)).ToArray()) {
                Lifts.Remove(lift);
                Debug.Log("Removing lift as it's no longer present in library: " + lift.LiftId);
            }

            // The indexer cannot miss here, because the removal step above left only ids that are
            // keys of liftOrders.
            Lifts = Lifts.OrderBy(ul => liftOrders[ul.LiftId]).ToList();
            
            // A null selection is left for the CurrentLift getters to default to "1".
            if (SelectedLiftId == null || actualIds.Contains(SelectedLiftId)) {
                return;
            }

            // Falls back to the first content lift with capacity 3 or more that the player owns.
            // OwnsLift being true means GetLift finds an entry, but First throws when no lift
            // qualifies.
            var profile = GetLift(ContentManager.Lifts.First(l => l.Capacity >= 3 && OwnsLift(l)).Id);
            UpdateLiftProfile(profile.Profile);
        }

        public void UnlockLift(ILiftProfile lift) {
            GetLift(lift.Id).Aquire();
        }

        /// <summary>
        /// Every call records the gift, even if it is a repeat. It unlocks and returns the first
        /// awarded lift not yet owned. For awarded ids "2" and "5" with "2" owned, lift "5" is
        /// unlocked and returned. It returns null when the gift has no lift award or all awarded
        /// lifts are owned.
        /// </summary>
        public ILiftProfile CollectGift(IGift gift) {
            Gifts.Add(new ReceivedGift(gift));
            
            if (!gift.HasLiftAward) {
                return null;
            }

            var foundLift = CheckLiftInGift(gift);
            if (foundLift != null) {
                UnlockLift(foundLift);
                return foundLift;
            }

            return null;
        }

        /// <summary>
        /// A null or empty id makes IsFacebookConnected false.
        /// </summary>
        public void ConnectFacebook(string fbid) {
            ConnectedFacebookId = fbid;
        }

        /// <summary>
        /// Stamps LastSeenAt in UTC and counts one more app session.
        /// </summary>
        public void UpdateAppSessionCount() {
            LastSeenAt = DateTime.UtcNow;
            AppSessionCount++;
        }

        public UserLift GetLift(string liftId) {
            return Lifts.FirstOrDefault(l => l.LiftId == liftId);
        }

        public ILiftProfile CheckLiftInGift(IGift gift) {
            return gift.AwardedLiftIds
                .Select(liftId => ContentManager.Lifts.GetItemById(liftId))
                .FirstOrDefault(lift => !OwnsLift(lift));
        }

        /// <summary>
        /// Matches entries by PowerUpId, and a new entry starts at zero before units are added. For
        /// example, with no entry and units 3, the result is one entry with 3 remaining usages.
        /// </summary>
        public void AcquirePowerUp(IPowerUp powerUp, int units = 1) {
            if (PowerUps == null) {
                PowerUps = new List<UserPowerUp>();
            }
            
            var userPowerUp = PowerUps.FirstOrDefault(p => p.PowerUpId == powerUp.Id);
            if (userPowerUp == null) {
                userPowerUp = new UserPowerUp(powerUp);
                PowerUps.Add(userPowerUp);
            }
            
            userPowerUp.Accumulate(units);
        }

        /// <summary>
        /// A missing entry throws InvalidOperationException, while CanUsePowerUp returns false in
        /// that case. With 2 remaining, asking for 3 returns false and changes nothing. Asking for
        /// 2 leaves 0, and IsDepleted becomes true.
        /// </summary>
        public bool TryConsumePowerUp(IPowerUp powerUp, int units) {
            var userPowerUp = PowerUps.FirstOrDefault(p => p.PowerUpId == powerUp.Id);
            if (userPowerUp == null) {
                throw new InvalidOperationException(
                    $"Trying to consume a power up of type {powerUp.Id} when it's not owned. This should not happen.");
            }

            if (userPowerUp.RemainingUsages < units) {
                return false;
            }
            
            userPowerUp.Consume(units);
            return true;
        }

        /// <summary>
        /// True while the matching entry has more than zero remaining usages.
        /// </summary>
        public bool CanUsePowerUp(IPowerUp powerUp) {
            if (PowerUps == null) {
                return false;
            }
            
            var userPowerUp = PowerUps.FirstOrDefault(p => p.PowerUpId == powerUp.Id);
            return userPowerUp != null && !userPowerUp.IsDepleted;
        }
    }

    /// <summary>
    /// Records one lift for the player: its id, upgrade counts and acquisition time. The lift
    /// counts as owned once AquiredAt has a value.
    /// </summary>
    public class UserLift: ILiftUpgrade {
        public string LiftId { get; set; }
        public int CapacityUpgrades { get; set; }
        public int SpeedUpgrades { get; set; }

        [JsonIgnore]
        public bool IsOwned { get { return AquiredAt.HasValue; } }
        
        [JsonProperty]
        public DateTime? AquiredAt { get; private set; }
        
        [JsonIgnore]
        public LiftProfile Profile {
            get {
                return _currentLift ?? (_currentLift = ContentManager.Lifts.GetItemById(LiftId));
            }
        }

        /// <summary>
        /// Base speed plus upgrades. For example, base 2 with 1 upgrade gives 3.
        /// </summary>
        [JsonIgnore]
        public int TotalSpeed {
            get {
                return Profile.Speed + SpeedUpgrades;
            }
        }

        [JsonIgnore]
        public int TotalCapacity {
            get {
                return Profile.Capacity + CapacityUpgrades;
            }
        }

        /// <summary>
        /// Strict comparison: a total speed of 3 against MaxSpeed 3 allows no more upgrades.
        /// </summary>
        [JsonIgnore]
        public bool CanUpgradeSpeed {
            get {
                return TotalSpeed < Profile.MaxSpeed;
            }
        }
        
        [JsonIgnore]
        public bool CanUpgradeCapacity {
            get {
                return TotalCapacity < Profile.MaxCapacity;
            }
        }

        public UserLift(string id) {
            LiftId = id;
        }

        /// <summary>
        /// Calling this again overwrites the earlier timestamp.
        /// </summary>
        public void Aquire() {
            AquiredAt = DateTime.UtcNow;
        }
        
        private LiftProfile _currentLift;

        public override string ToString()
        {
            return Profile.Name;
        }
    }

    /// <summary>
    /// Records that a gift was received and, once Confirm is called, when it was confirmed. The
    /// gift definition is resolved lazily from GiftId.
    /// </summary>
    public class ReceivedGift {
        [JsonProperty]
        public DateTime ReceivedAt { get; private set; }
        
        [JsonProperty]
        public DateTime? ConfirmedAt { get; private set; }
        
        [JsonProperty]
        public string GiftId { get; private set; }

        public bool IsConfirmed {
            get {
                return ConfirmedAt.HasValue;
            }
        }

        [JsonIgnore]
        public Gift Gift {
            get {
                return _actualGift ?? (_actualGift = ContentManager.Gifts.GetItemById(GiftId));
            }
        }
        
        private Gift _actualGift;

        /// <summary>
        /// Gives the serializer a way to create an instance before it fills the private-set
        /// properties.
        /// </summary>
        public ReceivedGift() {
            
        }

        public ReceivedGift(IGift gift) {
            ReceivedAt = DateTime.UtcNow;
            GiftId = gift.Id;
        }

        public void Confirm() {
            ConfirmedAt = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Counts usages of one power-up, keyed by PowerUpId.
    /// </summary>
    public class UserPowerUp : IUserPowerUp
    {
        public string PowerUpId { get; set; }
        public int RemainingUsages { get; set; }

        [JsonIgnore]
        public bool IsDepleted
        {
            get
            {
                return RemainingUsages <= 0;
            }
        }

        [JsonIgnore] public IPowerUp PowerUp
        {
            get
            {
                return _powerUp ?? (_powerUp = ContentManager.PowerUps.GetItemById(PowerUpId));
            }
        }
        
        private IPowerUp _powerUp;


        public UserPowerUp()
        {
        }

        public UserPowerUp(IPowerUp powerUp)
        {
            PowerUpId = powerUp.Id;
        }

        /// <summary>
        /// Does no range check, so calling it directly can push RemainingUsages below zero, which
        /// IsDepleted still treats as depleted.
        /// </summary>
        public void Consume(int units = 1)
        {
            RemainingUsages -= units;
        }

        public void Accumulate(int units = 1)
        {
            RemainingUsages += units;
        }

        public override string ToString()
        {
            return $"{PowerUpId}: {RemainingUsages}";
        }
    }
    
}
