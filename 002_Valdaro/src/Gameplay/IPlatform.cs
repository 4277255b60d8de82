/*
 * Describes one floor platform of a level: its position, side and floor numbers, its color and
 * visual, and the passengers standing on it. Setup takes the session, color, visual, walk
 * direction, two floor indices and a width. Refresh takes a frame delta plus whether the lift is
 * docked and whether this platform's objective is current. Passenger arrival, departure and
 * re-attachment come in through their own methods, and color, freezing and activation are set from
 * outside.
 */
using System.Collections.Generic;
using Fox;
using Valdaro.Core;
using Valdaro.Visuals;
using UnityEngine;

namespace Valdaro.Gameplay
{
	public interface IPlatform : IGameComponent
	{
		IColorProfile ColorProfile { get; }
		Color Color { get; }
		Transform Transform { get; }
		GameObject GameObject { get; }
		Vector3 SpawnPoint { get; }
		int Direction { get; }
		float PlatformLength { get; }
		bool IsAvailable { get; }
		List<IPassenger> Passengers { get; }
		bool IsLeftSide { get; }
		bool IsTopFloor { get; }
		bool IsUnderControls { get; }
		float SafeEndOfPlatform { get; }
		float ActualEndOfPlatform { get; }
		int Level { get; }
		IPlatformVisual Visual { get; }
		float YPosition { get; }
		Vector3 Position { get; }
		ILevel ParentLevel { get; set; }
		int FloorInTower { get; }
		Rect BoundingRect { get; }
		
		/// <summary>
		/// floorInObjective and floorNumberInTower are two separate floor indices, the same pair
		/// IPlatformVisual.Setup receives as floorInObjective and floorInTower.
		/// </summary>
		void Setup( IStageSession session, IColorProfile color, IPlatformVisual visual, int direction, int floorInObjective, int floorNumberInTower, float width );
		IPassenger CreatePassenger( IPassengerProfile profile, IPassengerType type, PassengerVisuals visuals, int passengerNumber );
		void Refresh( float deltaTime, bool hasLiftDocked, bool isCurrentObjective );
		/// <summary>
		/// Takes the same three arguments as IPlatformVisual.SetColor, where pending is named
		/// isPending.
		/// </summary>
		void SetColor(IColorProfile color, bool pending, bool autoActivateColor);
		void Undock();
		void PassengerArrived( IPassenger passenger, bool isForcedUnload );
		void PassengerLeft( IPassenger passenger );
		bool HasColorPresent(IColorProfile colorProfile);
		void Activate();
		void Hibernate();
		void SetToColorWithDelay(IColorProfile color, float fadeTime);
		void ReAttach(IPassenger passenger);
		/// <summary>
		/// Freeze takes a duration while Unfreeze takes none; IPlatformVisual declares the same
		/// pair.
		/// </summary>
		void Freeze(float freezeTime);
		void Unfreeze();
	}
}
