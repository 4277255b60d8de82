/*
 * Defines a tower level on top of IGameComponent: its Y position, its index in the tower, its left
 * and right platforms, and its passengers. Dock takes a lift and returns passengers; Refresh takes
 * a time step and a current-objective flag.
 */
using System.Collections.Generic;

using Valdaro.Core;

using UnityEngine;

namespace Valdaro.Gameplay
{
    public interface ILevel : IGameComponent
    {
        float YPosition { get; }
        int LevelInTower { get; }

        IPlatform LeftPlatform { get; }
        IPlatform RightPlatform { get; }

        IEnumerable<IPlatform> Platforms { get; }
        IEnumerable<IPassenger> Passengers { get; }

        void Refresh(float deltaTime, bool isCurrentObjective);

        bool HasColorPresent(IColorProfile colorProfile);

        IEnumerable<IPassenger> Dock(ILift lift);

        void Undock();

        void Activate();
    }
}
