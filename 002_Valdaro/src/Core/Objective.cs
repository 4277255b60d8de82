/*
 * Holds one level's serialized settings and builds the list of passenger requirements the player
 * must deliver. GenerateObjectiveRequirements splits UnitsToDeliver into weighted passenger items.
 * GenerateObjectiveRequirementsForEndlessMode instead makes one endless item per configured setup.
 * Both then pass their list to RandomizePlatformColors, which shares MaxColoredPlatforms among the
 * distinct base colours. ReadVisualData copies every StaticData-marked field from another
 * Objective onto this one. ObjectiveItem counts arrivals against one requirement, ObjectivePickup
 * picks a spawn time bounded by the objective's time limit, and the placement classes pair a level
 * with a side.
 */
using System.Linq;
using Fox.Extensions;
using Fox.Helpers;
using JetBrains.Annotations;
using Valdaro.Gameplay;
using UnityEngine;
using UnityEngine.Serialization;

namespace Valdaro.Core
{
    /// <summary>
    /// A PassengerSetup with a spawn delay; GenerateObjectiveRequirementsForEndlessMode copies
    /// MinTimeBeforeSpawn into each endless item, where IsAvailable compares it with elapsed time.
    /// </summary>
    [System.Serializable]
    public class EndlessModePassengerSetup : PassengerSetup
    {
        [SerializeField] private float _minTimeBeforeSpawn;

        public float MinTimeBeforeSpawn
        {
            get { return _minTimeBeforeSpawn; }
        }
    }

    /// <summary>
    /// Both generator methods read UnitsToDeliver, NumberOfFloors and the passenger lists from this
    /// instance, so these should be set before either is called.
    /// </summary>
    [System.Serializable]
    public class Objective
    {
        [UsedImplicitly]
        [SerializeField]
        private string _id;

        /// <summary>
        /// Exposed through GenerationMode; no method in this class reads it, so either generator
        /// runs whatever the mode is.
        /// </summary>
        [SerializeField] private ObjectiveRequirementMode _generationMode;

        /// <summary>
        /// Default range is 2 to 4; these two values are only stored and exposed here.
        /// </summary>
        [Header("Range for spawn interval")]
        [SerializeField]
        private float _passengerIntervalMin = 2;

        [SerializeField] private float _passengerIntervalMax = 4;

        /// <summary>
        /// FormerlySerializedAs lets data saved under the field name _passengers load into this
        /// list.
        /// </summary>
        [Header("Requirements used in static generation mode")]
        [UsedImplicitly]
        [SerializeField]
        [FormerlySerializedAs("_passengers")]
        private System.Collections.Generic.List<ObjectiveItem> _requirements;

        /// <summary>
        /// The total weight the generated items must add up to; GenerateObjectiveRequirements
        /// throws if they don't, and SkipCost is derived from it.
        /// </summary>
        [Header("Requirements spec in generated generation mode")]
        [UsedImplicitly]
        [SerializeField]
        private int _unitsToDeliver;

        /// <summary>
        /// Feeds MaxColoredPlatforms, which limits how many platforms the colour pass can hand out.
        /// </summary>
        [FormerlySerializedAs("_numberOfLevels")]
        [UsedImplicitly]
        [SerializeField]
        private int _numberOfFloors;

        /// <summary>
        /// Zero or below means no life limit, as HasLifeLimit reads it.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private int _maximumDeathCount;

        /// <summary>
        /// Zero or below means no time limit; a positive value also caps pickup spawn times in
        /// ObjectivePickup.SpawnTime.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private int _maxTime;

        [SerializeField] private int _levelNumber;
        /// <summary>
        /// Each field marked StaticData from here on is copied by ReadVisualData, so adding the
        /// attribute to a new field makes it part of that copy.
        /// </summary>
        [Header("Camera related settings")]
        [SerializeField, StaticData]
        private float _cameraSizeOffset;

        [SerializeField, StaticData]
        private float _cameraOffset;

        [SerializeField, StaticData]
        private float _spawnPointOffset;

        [SerializeField, StaticData]
        private float _baseLevelOffset;

        [SerializeField, StaticData]
        private float _fixedTransitionMovement;

        [SerializeField, StaticData]
        private float _lowerLiftLimitOffset;

        [SerializeField, StaticData]
        private float _upperLiftLimitOffset;

        [SerializeField, StaticData] private float _liftMovementDelay;
        [SerializeField, StaticData] private bool _usePatience = true;
        [SerializeField, StaticData] private bool _playerCanFail = true;
        [SerializeField, StaticData] private bool _showSteeringButtons = true;
        [SerializeField, StaticData] private bool _showPauseButton = true;

        [Header("Factor used to modify the passenger patience values in one place")]
        [SerializeField, StaticData]
        private float _patienceFactor = 1;

        [SerializeField, StaticData] private bool _useCameraZoom = true;
        [SerializeField, StaticData] private bool _showSlappyAd;

        /// <summary>
        /// Each entry becomes one endless item; more entries than MaxColoredPlatforms make endless
        /// generation throw.
        /// </summary>
        [Header("Endless mode")]
        [SerializeField]
        private System.Collections.Generic.List<EndlessModePassengerSetup> _endlessModePassengerTypes;

        [Header("Do we force spawn any pickups on the first run of this objective?")]
        [SerializeField]
        private System.Collections.Generic.List<ObjectivePickup> _forcedPickups;

        public System.Collections.Generic.List<ObjectivePickup> ForcedPickups
        {
            get { return _forcedPickups; }
        }

        public int MaxTime
        {
            get { return _maxTime; }
            set { _maxTime = value; }
        }

        /// <summary>
        /// Inputs for TestGenerate only: the pool of possible passengers and the must-use types.
        /// </summary>
        [Header("Debugging")]
        [SerializeField]
        private System.Collections.Generic.List<PassengerSetup> _testPassengerSetups;

        [SerializeField]
        private System.Collections.Generic.List<PassengerSetup> _testPassengerSetupsRecentlyUnlocked;

        /// <summary>
        /// Private and not marked SerializeField, so Unity does not save it; it only holds the text
        /// written by TestGenerate.
        /// </summary>
        private string _testGeneratedItems;

        public string TestGeneratedItems
        {
            get { return _testGeneratedItems; }
            set { _testGeneratedItems = value; }
        }

        public int UnitsToDeliver
        {
            get { return _unitsToDeliver; }
            set { _unitsToDeliver = value; }
        }

        /// <summary>
        /// Negative values count as no limit, the same as zero.
        /// </summary>
        public bool HasTimeLimit
        {
            get { return MaxTime > 0; }
        }

        public bool HasLifeLimit
        {
            get { return MaximumDeathCount > 0; }
        }

        public ObjectiveRequirementMode GenerationMode
        {
            get { return _generationMode; }
            set { _generationMode = value; }
        }

        public float LiftMovementDelay
        {
            get { return _liftMovementDelay; }
        }

        public float PatienceFactor
        {
            get { return _patienceFactor; }
        }

        public float UpperLiftLimitOffset
        {
            get { return _upperLiftLimitOffset; }
        }

        public float LowerLiftLimitOffset
        {
            get { return _lowerLiftLimitOffset; }
        }

        public float SpawnPointOffset
        {
            get { return _spawnPointOffset; }
            set { _spawnPointOffset = value; }
        }

        public bool UseCameraZoom
        {
            get { return _useCameraZoom; }
        }

        public float CameraOffset
        {
            get { return _cameraOffset; }
            set { _cameraOffset = value; }
        }

        public float BaseLevelOffset
        {
            get { return _baseLevelOffset; }
        }

        public float CameraSizeOffset
        {
            get { return _cameraSizeOffset; }
            set { _cameraSizeOffset = value; }
        }

        public bool PlayerCanFail
        {
            get { return _playerCanFail; }
            set { _playerCanFail = value; }
        }

        public bool UsePatience
        {
            get { return _usePatience; }
            set { _usePatience = value; }
        }

        public bool ShowSteeringButtons
        {
            get { return _showSteeringButtons; }
            set { _showSteeringButtons = value; }
        }

        public bool ShowPauseButton
        {
            get { return _showPauseButton; }
            set { _showPauseButton = value; }
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public System.Collections.Generic.List<ObjectiveItem> Requirements
        {
            get { return _requirements; }
            set { _requirements = value; }
        }

        public int MaximumDeathCount
        {
            get { return _maximumDeathCount; }
            set { _maximumDeathCount = value; }
        }

        public int NumberOfFloors
        {
            get { return _numberOfFloors; }
            set { _numberOfFloors = value; }
        }

        public float PassengerIntervalMin
        {
            get { return _passengerIntervalMin; }
            set { _passengerIntervalMin = value; }
        }

        public float PassengerIntervalMax
        {
            get { return _passengerIntervalMax; }
            set { _passengerIntervalMax = value; }
        }

        public int LevelNumber
        {
            get { return _levelNumber; }
            set { _levelNumber = value; }
        }

        public float FixedTransitionMovement
        {
            get { return _fixedTransitionMovement; }
        }

        /// <summary>
        /// An exact comparison with 0f, so any nonzero offset, however small, counts as present.
        /// </summary>
        public bool HasCameraSizeOffset
        {
            get { return !CameraSizeOffset.Equals(0f); }
        }

        public bool HasCameraOffset
        {
            get { return !CameraOffset.Equals(0f); }
        }

        public bool ShowSlappyAd
        {
            get { return _showSlappyAd; }
        }

        /// <summary>
        /// A third of the units, rounded up: 10 units gives 3.33, so 4; 9 gives 3; 0 gives 0.
        /// </summary>
        public int SkipCost
        {
            get { return Mathf.CeilToInt(UnitsToDeliver / 3f); }
        }

        public System.Collections.Generic.List<PassengerSetup> TestPassengerSetups
        {
            get { return _testPassengerSetups; }
            set { _testPassengerSetups = value; }
        }

        /// <summary>
        /// Two platforms per floor minus two: 4 floors give 6 and 1 floor gives 0.
        /// </summary>
        private int MaxColoredPlatforms
        {
            get { return _numberOfFloors * 2 - 2; }
        }

        /// <summary>
        /// Returns Id unchanged, which is null when no id was set.
        /// </summary>
        public override string ToString()
        {
            return Id;
        }

        /// <summary>
        /// GetAllFieldsWithAttribute looks up the StaticData fields on this instance's runtime
        /// type. Each one is read from existing and written into this object, so other fields keep
        /// their own values. FieldInfo.GetValue on an instance field needs a real object, so
        /// existing must not be null.
        /// </summary>
        public void ReadVisualData(Objective existing)
        {
            System.Reflection.FieldInfo[] fields = GetType().GetAllFieldsWithAttribute<StaticDataAttribute>().ToArray();
            foreach (System.Reflection.FieldInfo field in fields)
            {
                object value = field.GetValue(existing);
                field.SetValue(this, value); //ie. objective._showSlappyAd = existing._showSlappyAd
            }
        }

        /// <summary>
        /// Splits UnitsToDeliver into passenger items. The result is one item per type and colour
        /// pair, with counts whose weights add up exactly to UnitsToDeliver. It then hands the list
        /// to RandomizePlatformColors. The must-use types are placed once each before random picks
        /// from the pool. Shuffle is called on the caller's own possiblePassengers list.
        /// </summary>
        public System.Collections.Generic.List<ObjectiveItem> GenerateObjectiveRequirements(
            System.Collections.Generic.List<PassengerSetup> possiblePassengers, System.Collections.Generic.IEnumerable<PassengerSetup> mustUsePassengerTypes)
        {
            // Picks one weight-1 setup before the shuffle. The null check below allows for none
            // being found.
            var defaultSingleUnitType = possiblePassengers
                .Where(p => p.Type.Weight == 1).GetRandomElement();
            var generatedRequirements = new System.Collections.Generic.List<ObjectiveItem>();
            // A null must-use collection is only reported here, together with the passenger list.
            // The Queue constructor below then throws ArgumentNullException on null, so this
            // report is all that is recorded before the throw.
            if (mustUsePassengerTypes == null)
            {
                string combinedString =
                    possiblePassengers.Select(up => up.ColorId + ":" + up.TypeId).Aggregate((a, b) => a + "\n" + b);
                string errorMessage =
                    "Exception about to happen! recentlyUnlocked is null. Objective " + Id + ". possiblePassengers:\n" +
                    combinedString;
                this.GetAnalyticsManager().ReportError(errorMessage);
            }

            var recentlyUnlocked = new System.Collections.Generic.Queue<PassengerSetup>(mustUsePassengerTypes);

            // Must-use types take slots first. For example, a limit of 4 with one must-use type
            // leaves 3 random types. A negative result makes Take return nothing.
            int freeSlots = ContentManager.GameConstants.MaxPassengerTypesPerObjective - recentlyUnlocked.Count;
            possiblePassengers.Shuffle();

            var activeTypes = possiblePassengers.Take(freeSlots).ToList();
            // Keeps a single-unit type in the pool, so small rolls always find a passenger that fits.
            if (defaultSingleUnitType != null && activeTypes.Count > 0 && !activeTypes.Any(p => p.Type.Weight == 1))
                activeTypes[activeTypes.Count - 1] = defaultSingleUnitType;

            // Each pass rolls units from 1 to remainingWeight; the integer Range excludes its
            // upper bound, hence the +1. Example with 5 units and pool weights 1 and 3: a roll of
            // 4 picks weight 3, leaving 2, and that type is then dropped. Later rolls of 1 or 2
            // pick weight 1 twice, giving 3x1 plus 1x2, which is 5.
            int remainingWeight = UnitsToDeliver;
            while (remainingWeight > 0)
            {
                int units = UnityEngine.Random.Range(1, remainingWeight + 1);
                //If there is no possible passenger to fit randomized weight units, just endup with spawning a bunch of small types.
                if (!activeTypes.Any(p => p.Type.Weight <= units) && !recentlyUnlocked.Any(p => p.Type.Weight <= remainingWeight))
                {
                    // The single-unit type kept in the pool above fits every roll, so this is reached
                    // only when the must-use types took every slot, left the pool empty and no longer
                    // fit. Its item is created when no single unit was picked yet. All leftover weight
                    // is then added as single units, which keeps the sum equal to UnitsToDeliver.
                    var singleUnitItem = generatedRequirements.FirstOrDefault(i => i.PassengerTypeId == defaultSingleUnitType.TypeId);
                    if (singleUnitItem == null)
                    {
                        // The fallback item gets no MaxActiveInstances, so it keeps the default -1
                        // and has no instance limit.
                        generatedRequirements.Add(singleUnitItem = new ObjectiveItem { PassengerColorId = defaultSingleUnitType.ColorId, PassengerTypeId = defaultSingleUnitType.TypeId });
                    }
                    singleUnitItem.Count += remainingWeight;
                    break;
                }

                // Must-use types come first, in queue order, for as long as any of them still fits
                // the remaining weight: a head that no longer fits goes to the back. After that, a
                // random active type that fits the roll is picked.
                while (recentlyUnlocked.Any(p => p.Type.Weight <= remainingWeight) && recentlyUnlocked.Peek().Type.Weight > remainingWeight)
                {
                    recentlyUnlocked.Enqueue(recentlyUnlocked.Dequeue());
                }
                // A dequeued must-use type is not put back, so each queue entry gives exactly one
                // passenger. Pool picks are checked against the roll, not against the remaining
                // weight.
                var selectedPassenger = recentlyUnlocked.Any(p => p.Type.Weight <= remainingWeight)
                    ? recentlyUnlocked.Dequeue()
                    : activeTypes.Where(p => p.Type.Weight <= units).GetRandomElement();
                // Weight divided by itself is 1 for any positive weight, so each pass adds one
                // passenger and takes away its whole weight.
                var count =
                    Mathf.FloorToInt((float)selectedPassenger.Type.Weight / selectedPassenger.Type.Weight); //just 1;
                int weight = count * selectedPassenger.Type.Weight;
                var item = generatedRequirements.FirstOrDefault(i =>
                    i.PassengerTypeId == selectedPassenger.TypeId && i.PassengerColorId == selectedPassenger.ColorId);
                // Types heavier than 2 get a MaxActiveInstances of 1, which HasInstanceLimit
                // treats as a limit. Lighter types get -1, which means no limit.
                if (item == null)
                {
                    item = new ObjectiveItem
                    {
                        PassengerColorId = selectedPassenger.ColorId,
                        PassengerTypeId = selectedPassenger.TypeId,
                        MaxActiveInstances = selectedPassenger.Type.Weight > 2 ? 1 : -1
                    };
                }

                item.Count += count;
                remainingWeight -= weight;
                // Rolls never go above remainingWeight, so a type heavier than what is left can
                // never fit again and leaves the pool. Remove does nothing for must-use types,
                // which were never in activeTypes.
                if (selectedPassenger.Type.Weight > remainingWeight)
                {
                    activeTypes.Remove(selectedPassenger);
                }

                // An item found by the lookup above is already in the list; only new items are
                // added, so each type and colour pair appears once.
                if (!generatedRequirements.Contains(item))
                {
                    generatedRequirements.Add(item);
                }
            }

            // TotalWeight looks up each type's weight again through ContentManager. With 0 units
            // the loop never runs, the empty list sums to 0 and passes this check.
            if (generatedRequirements.Sum(i => i.TotalWeight) != UnitsToDeliver)
            {
                throw new System.InvalidOperationException(
                    "The units randomized did not match the units to deliver, this should never happen.");
            }

            RandomizePlatformColors(generatedRequirements);
            return generatedRequirements;
        }

        /// <summary>
        /// Each setup becomes an item with Count set to int.MaxValue, which Remaining and
        /// IsFulfilled treat as never done. Example: 3 floors give 4 platforms, so 5 setups throw.
        /// Setups are checked one by one, not by distinct colour.
        /// </summary>
        public System.Collections.Generic.List<ObjectiveItem> GenerateObjectiveRequirementsForEndlessMode()
        {
            var recentlyUnlocked = _endlessModePassengerTypes.ToList();

            if (recentlyUnlocked.Count > MaxColoredPlatforms)
            {
                throw new System.InvalidOperationException("Can not use objective " + Id +
                                                           " to run endless mode as it has to few floors");
            }

            var generatedRequirements = recentlyUnlocked.Select(passenger => new ObjectiveItem()
            {
                PassengerColorId = passenger.ColorId,
                PassengerTypeId = passenger.TypeId,
                MaxActiveInstances = passenger.Type.Weight > 2 ? 1 : -1,
                Count = int.MaxValue, //pseudo infinite
                MinTimeBeforeSpawn = passenger.MinTimeBeforeSpawn
            }).ToList(); //array of at most "number of platforms" options
            // With a cap of 1, the upper bound in RandomizePlatformColors is at most 1. Because
            // item count is at most MaxColoredPlatforms, the reserve never goes below zero, so
            // each distinct colour gets exactly one platform.
            RandomizePlatformColors(generatedRequirements, 1);
            return generatedRequirements;
        }

        /// <summary>
        /// Runs the generator 500 times on the debug lists and keeps only the last result. Any run
        /// that throws the sum-mismatch exception stops the method, so returning means every run
        /// passed that check. It then writes each item plus the total weight into
        /// TestGeneratedItems.
        /// </summary>
        public void TestGenerate()
        {
            System.Collections.Generic.List<ObjectiveItem> lastResult = null;
            for (int i = 0; i < 500; i++)
            {
                lastResult = GenerateObjectiveRequirements(_testPassengerSetups, _testPassengerSetupsRecentlyUnlocked);
            }

            var stringBuilder = new System.Text.StringBuilder();
            foreach (var requirement in lastResult)
            {
                stringBuilder.AppendLine(requirement.ToString());
            }

            stringBuilder.AppendLine("Sum: " + lastResult.Sum(i => i.TotalWeight));
            TestGeneratedItems = stringBuilder.ToString();
        }

        /// <summary>
        /// First resets every item to 0 platforms, then keeps only the first item of each base
        /// colour. Other items of the same colour stay at 0. Colours are handled from the highest
        /// Count down. Each gets 1 up to max platforms, where max is at most 3 and also limited by
        /// platformCap when that is positive. One platform is held back for each colour not yet
        /// handled.
        /// </summary>
        public void RandomizePlatformColors(System.Collections.Generic.List<ObjectiveItem> items, int platformCap = -1)
        {
            foreach (var platforms in items)
            {
                platforms.PlatformsGenerated = 0;
            }

            var uniqueColorsInObjective =
                items.GroupBy(oi => oi.PassengerColor.BaseColor.ToString()).Select(g => g.First()).ToList();
            int availablePlatforms = MaxColoredPlatforms;
            int remainingColors = uniqueColorsInObjective.Count;

            foreach (var item in uniqueColorsInObjective.OrderByDescending(i => i.Count))
            {
                // Example with 6 platforms and 3 colours: the first gets 1 to 3 (say 3), the
                // second 1 to 2 (say 2), and the last exactly 1, which uses all 6.
                int reserved = availablePlatforms - remainingColors; //save 1 options for all remaining
                int max = 1 + reserved;
                max = Mathf.Min(3, max);
                if (platformCap > 0) max = Mathf.Min(max, platformCap);
                item.PlatformsGenerated = UnityEngine.Random.Range(1, max + 1);

                availablePlatforms -= item.PlatformsGenerated;
                remainingColors--;
            }
        }
    }

    /// <summary>
    /// Attribute used for fields that contain static data, used in hot reloading.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class StaticDataAttribute : System.Attribute
    {
    }

    /// <summary>
    /// One pickup to spawn by id within a time range, resolved through ContentManager.
    /// </summary>
    [System.Serializable]
    public class ObjectivePickup
    {
        [PickupId]
        [SerializeField]
        private string _pickupId;

        [SerializeField] private Vector2 _spawnRange;
        private IPickup _pickup;
        
        public IPickup Pickup
        {
            // The lookup result is cached on first access; a null result is not cached, so the
            // lookup runs again on the next access.
            get { return _pickup ?? (_pickup = ContentManager.Pickups.GetItemById(_pickupId)); }
        }
        
        /// <summary>
        /// Vector2 is a struct, so changes to range leave _spawnRange unchanged. With a time limit
        /// of 60: a range of 10 to 90 becomes 10 to 60, and a range of 5 to 0 becomes 5 to 60.
        /// Without a limit the range is used as stored.
        /// </summary>
        public float SpawnTime(Objective objective)
        {
            var range = _spawnRange;
            if (objective.HasTimeLimit && range.y > objective.MaxTime) range.y = objective.MaxTime;
            if (objective.HasTimeLimit && range.y <= 0) range.y = objective.MaxTime;
            return UnityEngine.Random.Range(range.x, range.y);
        }
    }

    /// <summary>
    /// One requirement: how many passengers of a colour and type must arrive, plus spawn and
    /// platform settings for them.
    /// </summary>
    [System.Serializable]
    public class ObjectiveItem
    {
        [PassengerColorId]
        [UsedImplicitly]
        [SerializeField]
        private string _passengerColorId;

        [PassengerTypeId]
        [UsedImplicitly]
        [SerializeField]
        private string _passengerTypeId;

        [UsedImplicitly]
        [SerializeField]
        private int _count;

        [UsedImplicitly]
        [SerializeField]
        private int _passengersGenerated = -1;

        /// <summary>
        /// -1 means no cap; HasInstanceLimit is true only above zero.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private int _maxActiveInstances = -1;

        /// <summary>
        /// RandomizePlatformColors resets this to 0 before setting it again, so the default of 1
        /// only lasts until that pass.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private int _platformsGenerated = 1;

        [UsedImplicitly]
        [SerializeField]
        private System.Collections.Generic.List<PlatformPlacement> _fixedPlatformPlacements;

        [UsedImplicitly]
        [SerializeField]
        private System.Collections.Generic.List<PassengerPlatformPlacement> _fixedPassengerPlacements;
        
        [UsedImplicitly]
        [SerializeField]
        private float _minTimeBeforeSpawn;
        
        public float MinTimeBeforeSpawn
        {
            get { return _minTimeBeforeSpawn; }
            set { _minTimeBeforeSpawn = value; }
        }

        public System.Collections.Generic.List<PassengerPlatformPlacement> FixedPassengerPlacements
        {
            get { return _fixedPassengerPlacements; }
            set { _fixedPassengerPlacements = value; }
        }

        public System.Collections.Generic.List<PlatformPlacement> FixedPlatformPlacements
        {
            get { return _fixedPlatformPlacements; }
            set { _fixedPlatformPlacements = value; }
        }

        public int MaxActiveInstances
        {
            get { return _maxActiveInstances; }
            set { _maxActiveInstances = value; }
        }

        public int PlatformsGenerated
        {
            get { return _platformsGenerated; }
            set { _platformsGenerated = value; }
        }
        
        public int PassengersGenerated
        {
            get { return _passengersGenerated; }
            set { _passengersGenerated = value; }
        }

        public string PassengerTypeId
        {
            get { return _passengerTypeId; }
            set { _passengerTypeId = value; }
        }

        public string PassengerColorId
        {
            get { return _passengerColorId; }
            set { _passengerColorId = value; }
        }

        public int Count
        {
            get { return _count; }
            set { _count = value; }
        }

        public bool HasInstanceLimit
        {
            get { return _maxActiveInstances > 0; }
        }

        /// <summary>
        /// Only the passenger placements list is created here; FixedPlatformPlacements stays null
        /// when an item is built in code, until it is set.
        /// </summary>
        public ObjectiveItem()
        {
            FixedPassengerPlacements = new System.Collections.Generic.List<PassengerPlatformPlacement>();
        }

        [Newtonsoft.Json.JsonIgnore]
        public string UniqueId
        {
            // The colour id and type id joined by a colon.
            get { return string.Format("{0}:{1}", PassengerColorId, PassengerTypeId); }
        }

        public int TotalWeight
        {
            // Count times the weight of the type: 2 passengers of weight 3 give 6. The type id
            // must resolve through ContentManager.
            get { return Count * ContentManager.Passengers.GetTypeById(_passengerTypeId).Weight; }
        }

        [Newtonsoft.Json.JsonIgnore]
        public PassengerProfile PassengerColor
        {
            get { return ContentManager.Passengers.GetColorById(_passengerColorId); }
        }

        public override string ToString()
        {
            // With both ids set the text is colour/type: count (platforms); otherwise it is the
            // type id alone, or else the colour id.
            if (!string.IsNullOrEmpty(PassengerTypeId) && !string.IsNullOrEmpty(PassengerColorId))
            {
                return string.Format("{0}/{1}: {2} ({3})", PassengerColorId, PassengerTypeId, Count,
                    PlatformsGenerated);
            }

            if (!string.IsNullOrEmpty(PassengerTypeId))
            {
                return PassengerTypeId;
            }

            return PassengerColorId;
        }

        public bool IsFulfilled(System.Collections.Generic.List<IPassenger> arrivers)
        {
            // Endless items, whose Count is int.MaxValue, are never fulfilled.
            return Count != int.MaxValue && Remaining(arrivers) <= 0;
        }

        /// <summary>
        /// Matches on colour and type when both are set, otherwise on whichever one is set; with
        /// neither set it returns Count. Extra arrivals make it negative: a Count of 3 with 4
        /// matches gives -1, which IsFulfilled treats as done.
        /// </summary>
        public int Remaining(System.Collections.Generic.List<IPassenger> arrivers)
        {
            if (Count == int.MaxValue) return int.MaxValue;
            if (!string.IsNullOrEmpty(PassengerTypeId) && !string.IsNullOrEmpty(PassengerColorId))
            {
                return Count - arrivers.Count(a =>
                    a.Profile.Id == PassengerColorId && a.Type.Id == PassengerTypeId);
            }

            if (!string.IsNullOrEmpty(PassengerTypeId))
            {
                return Count - arrivers.Count(a => a.Type.Id == PassengerTypeId);
            }

            if (!string.IsNullOrEmpty(PassengerColorId))
            {
                return Count - arrivers.Count(a => a.Profile.Id == PassengerColorId);
            }

            return Count;
        }

        public bool IsAvailable(float elapsedTime)
        {
            return elapsedTime >= _minTimeBeforeSpawn;
        }
        /// <summary>
        /// Method used to parse strings with the values count (number of inctance) and platformUsage (node generated) together inside parenthesis.
        /// </summary>
        public static ObjectiveItem Parse(string value, string color, string type)
        {
            // Example: "3 (2)" gives Count 3 and PlatformsGenerated 2. Regex.Match uses the first
            // match anywhere in value. Brackets that are empty or hold text that is not a number
            // make int.Parse throw FormatException instead of returning null. A count of 0 returns
            // null.
            var item = new ObjectiveItem();
            //we need one or more decimal digits, followed by 0 or 1 spaces, followed by a parenthesis with some value inside.
            const string pattern = @"([0-9]+)\s?\(([^\)]*)\)";//match a number followed by a wihte space, followed by a "(" and then match everything until a given ")" and capture that third group.
            var match = System.Text.RegularExpressions.Regex.Match(value, pattern);
            if (!match.Success || match.Groups.Count < 3)
                return null;
            item.Count = int.Parse(match.Groups[1].Value); //limited amount of passengers
            if (item.Count <= 0)
                return null;
            item.PlatformsGenerated = int.Parse(match.Groups[2].Value);
            item.PassengerColorId = color;
            item.PassengerTypeId = type;
            // Unlike the generators, which use type weight, this decides the instance cap from the
            // type id string alone.
            item.MaxActiveInstances = type == "Large" ? 1 : -1;
            return item;
        }
    }

    /// <summary>
    /// A platform position given as a level number and a side.
    /// </summary>
    [System.Serializable]
    public class PlatformPlacement
    {
        [UsedImplicitly]
        [SerializeField]
        private int _level;

        [UsedImplicitly]
        [SerializeField]
        private bool _isLeftSide;

        public int Level
        {
            get { return _level; }
            set { _level = value; }
        }

        public bool IsLeftSide
        {
            get { return _isLeftSide; }
            set { _isLeftSide = value; }
        }
    }

    /// <summary>
    /// Adds a flag saying whether this placement applies to every passenger of the item.
    /// </summary>
    [System.Serializable]
    public class PassengerPlatformPlacement : PlatformPlacement
    {
        [UsedImplicitly]
        [SerializeField]
        private bool _useForAllPassengers;

        public bool UseForAllPassengers
        {
            get { return _useForAllPassengers; }
            set { _useForAllPassengers = value; }
        }
    }
}
