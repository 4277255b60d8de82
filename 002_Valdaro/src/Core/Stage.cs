/*
 * Holds one stage's serialized configuration: objectives, visuals, allowed pickups, the completion
 * gift, unlocks, endless-mode intervals and freeze-platform offsets, exposed mostly through
 * read-only properties. A few members derive values: FloorCount sums objective floors,
 * GetPercentageOfObjective and GetProgressLabelText place an objective within the list, and
 * GetVisualsForType looks up passenger visuals by type ID. MandatoryPassengerTypes is assigned by
 * StageLibrary.Init rather than read from serialized data. ReadValues and Clone implement
 * IUpdateable, copying four fields from another stage or making a shallow copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fox;
using Fox.Helpers;
using JetBrains.Annotations;
using Valdaro.Visuals;
using Newtonsoft.Json;
using UnityEngine;

namespace Valdaro.Core
{
	[Serializable]
	public class Stage : IUpdateable<Stage>
	{
		#region State
		[ReadOnly, SerializeField]
		private string _id;
		[SerializeField] 
		private List<Objective> _objectives;
		[HideInInspector, SerializeField]
		int _thrustAllowance;
		[Header("Which visuals should we use on this stage?")]
		[SerializeField] StageVisuals _visuals;
		[SerializeField] List<PassengerVisuals> _passengerVisuals;
		[Header("What pickups are allowed on this stage?")]
		[PickupId, SerializeField] string[] _availablePickups;
		[Header("What gift should we award the player on stage complete?")]
		[GiftId, SerializeField] string _giftId;
		[Header("Which passenger types will be unlocked on stage complete?")]
		[SerializeField] List<PassengerSetup> _passengersToUnlock;
		
		[Header("Which passenger visual variations will be unlocked on stage complete?")]
		[PassengerVisualVariationId, SerializeField] List<string> _passengerVariationsToUnlock;
		
		[Header("Should we show an ad when user finish this stage?")]
		[SerializeField] bool _showAdOnCompletion;
		[SerializeField] Material _coloredPlatformMaterial;
		[LiftId("None"), SerializeField] string _forcedLiftId;
		[SerializeField] ExtendedAudioClip _environmentClip;
		
		[SerializeField] bool _keepPreviousObjectiveAlive;
		[SerializeField] int _order;
		[SerializeField] int _checkpointCost;
		
		[Header("Endless mode configuration")]
		[SerializeField] bool _isEndlessModeStage;
		[SerializeField] List<IntervalValue> _speedFactorIntervals;
		[SerializeField] IntervalValue _continousSpeedIncrease;
		[SerializeField] List<IntervalValue> _passengerSpawnIntervals;
		/// <summary>
		/// Defaults to 2 when no other value is set in the inspector.
		/// </summary>
		[SerializeField] int _maxSimultaneousPickups = 2;
		[Header("Misc")]
		[SerializeField] bool _preCreateNextObjective = true;
		#endregion
		public List<IntervalValue> PassengerSpawnIntervals { get { return _passengerSpawnIntervals; } }
		public bool KeepPreviousObjectiveAlive { get { return _keepPreviousObjectiveAlive; } }
		public int Order { get { return _order; } }
		/// <summary>
		/// Defaults to -5 when no other value is set in the inspector.
		/// </summary>
		[SerializeField] float _liftVerticalStartPosition = -5f;
		public bool ShowAdOnCompletion { get
		{
			return _showAdOnCompletion;
		} }
		public bool IsEndlessModeStage { get { return _isEndlessModeStage; } }
		public float LiftVerticalStartPosition { get { return _liftVerticalStartPosition; } }
		public List<IntervalValue> SpeedFactorIntervals { get { return _speedFactorIntervals; } }
		public ExtendedAudioClip EnvironmentClip
		{
			get { return _environmentClip; }
			set { _environmentClip = value; }
		}
		public string ForcedLiftId { get { return _forcedLiftId; } }
		/// <summary>
		/// A null or empty ID both mean no lift is forced.
		/// </summary>
		public bool HasForcedLift { get { return !string.IsNullOrEmpty(_forcedLiftId); } }
		public Material ColoredPlatformMaterial { get { return _coloredPlatformMaterial; } }
		public int MaxSimultaneousPickups { get { return _maxSimultaneousPickups; } }
		public bool PreCreateNextObjective { get { return _preCreateNextObjective; } }
		public string GiftId { get { return _giftId; } }
		/// <summary>
		/// True when at least one pickup ID is listed; Any throws if the array is null.
		/// </summary>
		public bool AllowPickups
		{
			get
			{
				return _availablePickups.Any();
			}
		}	
		/// <summary>
		/// Only a positive allowance counts as a limit, so 0 or a negative value means unlimited
		/// thrust.
		/// </summary>
		public bool HasThrustLimit
		{
			get
			{
				return ThrustAllowance > 0;
			}
		}
		public int ThrustAllowance
		{
			get
			{
				return _thrustAllowance;
			}
			set
			{
				_thrustAllowance = value;
			}
		}
		public List<Objective> Objectives
		{
			get
			{
				return _objectives;
			}
			set
			{
				_objectives = value;
			}
		}
		/// <summary>
		/// A freshly constructed stage therefore has an empty, non-null objective list.
		/// </summary>
		public Stage()
		{
			Objectives = new List<Objective>();
		}
		/// <summary>
		/// JsonIgnore leaves these properties out when Json.NET serializes a stage.
		/// </summary>
		[JsonIgnore]
		public int FloorCount
		{
			// For example, objectives with 3, 4 and 5 floors give 12.
			get { return Objectives.Sum(o => o.NumberOfFloors); }
		}
		[JsonIgnore]
		public StageVisuals Visuals
		{
			get { return _visuals; }
		}
		[JsonIgnore]
		public List<PassengerVisuals> PassengerVisuals
		{
			get
			{
				return _passengerVisuals;
			}
		}
		public bool IsTutorial
		{
			// Exact, case-sensitive comparison with the stage ID.
			get { return _id == "Tutorial"; }
		}

		public string[] AvailablePickups
		{
			get
			{
				return _availablePickups;
			}
			set
			{
				_availablePickups = value;
			}
		}
		public override string ToString()
		{
			return Id;
		}
		/// <summary>
		/// First throws when no entry matches; that exception is replaced with one naming the
		/// passenger type and stage, without keeping the original as the inner exception.
		/// </summary>
		public PassengerVisuals GetVisualsForType(string passengerType)
		{
			try
			{
				return _passengerVisuals.First(pv => pv.TypeId == passengerType);
			}
			catch (InvalidOperationException)
			{
				throw new InvalidOperationException(String.Format("Could not find visuals for passenger type {0} in stage {1}",
				                                                  passengerType, Id));
			}
		}
		public string RequirementsAsString
		{
			get
			{
				return "";
			}
		}
	
		string _cachedRequirementsAsString;

		int? _uniqueNumberOfColors;
		public int UniqueNumberOfColors
		{
			get
			{
				return 0;
			}
		}
		public List<PassengerSetup> PassengersToUnlock
		{
			get
			{
				return _passengersToUnlock;
			}
		}
		public List<string> PassengerVariationsToUnlock
		{
			get
			{
				return _passengerVariationsToUnlock;
			}
		}
		public int CheckpointCost { get { return _checkpointCost; } }

		public List<PassengerSetup> MandatoryPassengerTypes { get; set; }

		#region IUpdateable implementation
		public string Id
		{
			get { return _id; }
			set { _id = value; }
		}

		/// <summary>
		/// The objective's 1-based position over the count: the 2nd of 4 gives 0.5; an objective
		/// not in the list gives 0.
		/// </summary>
		public float GetPercentageOfObjective(Objective objective)
		{
			return (float) (Objectives.IndexOf(objective) + 1) / Objectives.Count;
		}

		/// <summary>
		/// Same position as text, for example "2/4"; an objective not in the list gives "0/4".
		/// </summary>
		public string GetProgressLabelText(Objective objective)
		{
			return (Objectives.IndexOf(objective) + 1) + "/" + Objectives.Count;
		}

		public IntervalValue ContinousSpeedIncrease
		{
			get { return _continousSpeedIncrease; }
		}
	
		/// <summary>
		/// Only objectives, thrust allowance, pickups and gift ID are taken from the source, and
		/// the list and array references are shared with it rather than copied.
		/// </summary>
		public void ReadValues(Stage source)
		{
			_objectives = source.Objectives;
			_thrustAllowance = source.ThrustAllowance;
			_availablePickups = source.AvailablePickups;
			_giftId = source.GiftId;
		}

		/// <summary>
		/// MemberwiseClone is shallow, so the clone shares every list, array and asset reference
		/// with the original.
		/// </summary>
		public Stage Clone()
		{
			return (Stage)this.MemberwiseClone();
		}

		#endregion

		[Header("Freeze powerUp platform setup")]
		[SerializeField] Vector3 _icePlatformPosOffset;
		/// <summary>
		/// Defaults to a scale of one on each axis.
		/// </summary>
		[SerializeField] Vector3 _icePlatformSizeOffset = Vector3.one;
		public Vector3 IcePlatformPosOffset
		{
			get { return _icePlatformPosOffset; }
		}
		public Vector3 IcePlatformSizeOffset
		{
			get { return _icePlatformSizeOffset; }
		}
	}
}
