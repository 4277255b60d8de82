using UnityEngine;

namespace Valdaro.Visuals
{
    /// <summary>
    /// Game camera, which adapts the view to the screen.
    /// </summary>
    public interface IGameCamera
    {
        Rect DefaultBounds { get; }
        float AdjustmentOffset { get; }
        Camera Camera { get; }
        
        /// <summary>
        /// Compensates the size of the camera view bounds to keep everything inside the area shown.
        /// </summary>
        /// <param name="orthoSize">The size of the camera</param>
        /// <returns>The bounds of the game area</returns>
        Rect CalcViewBounds(float orthoSize);

        /// <summary>
        /// Scales content to the screen size; the stage session has a matching ScreenMultiplier.
        /// </summary>
        float ScreenMultiplier { get; }
        /// <summary>
        /// Distance beyond which an object counts as off screen.
        /// </summary>
        float OutsideViewDistance { get; }
    }
}
