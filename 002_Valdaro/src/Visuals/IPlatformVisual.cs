using Valdaro.Core;
using Valdaro.Gameplay;
using UnityEngine;

namespace Valdaro.Visuals
{
    /// <summary>
    /// Visual side of a platform, including the mesh used for the colour teleport effect.
    /// </summary>
    public interface IPlatformVisual : IGameComponent
    {
        Transform Transform { get;  }
        float Length { get;  }
        /// <summary>
        /// isLeftSide sets which side the platform sits on.
        /// </summary>
        void Setup(IStageSession session, int floorInObjective, int floorInTower, bool isLeftSide);
        
        /// <summary>
        /// Gets flag that determines if this platform visual was manually generated and assigned in the editor.
        /// </summary>
        bool WasManuallyGenerated { get; }
        
        /// <summary>
        /// Gets the mesh that contains vertex paint that determines what color a passenger has to be to profit from the color teleport system.
        /// </summary>
        Mesh EffectsMesh { get; }
        
        /// <summary>
        /// Gets the transform of the object that contains the effect mesh.
        /// </summary>
        Transform EffectsTransform { get; }
        /// <summary>
        /// Scale is read with EffectsTransform when placing effects.
        /// </summary>
        Vector3 Scale { get; }
        
        void Show();
        void Hide();
        /// <summary>
        /// Matches IPlatform.SetColor: a pending colour shows only when autoActivateColor is true
        /// or the visual is activated later.
        /// </summary>
        void SetColor(IColorProfile color, bool isPending, bool autoActivateColor);
        void ShowFriendsOnPlatform(System.Collections.Generic.IEnumerable<string> users);
        void PassengerArrived( IPassenger passenger );
        /// <summary>
        /// Kept apart from PassengerArrived so an arrival by a passenger of the wrong colour can
        /// look different.
        /// </summary>
        void ConfusedPassengerArrived(IPassenger passenger);
        void PassengerLeft( IPassenger passenger );
        void Highlight();
        void Activate();
        /// <summary>
        /// Fades back to the given colour over fadeTime seconds.
        /// </summary>
        void ResetToColor(IColorProfile color, float fadeTime);
        void Freeze(float freezeTime);
        void Unfreeze();
    }
}
