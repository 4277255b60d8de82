using System;
using DG.Tweening;
using UnityEngine;

namespace Fox.UI
{
    public partial class ScreenManager
    {
        /// <summary>
        /// The x-slide for the screen in the canvas's render mode, as PrepareDefaultTransition
        /// places it: (end x, duration, snapping) tweens the world x on an overlay canvas and the
        /// local x on a camera canvas.
        /// </summary>
        protected Func<float, float, bool, Tweener> GetMoveMethod(ScreenBase screen)
        {
            var target = screen.transform;
            switch (_canvas.renderMode)
            {
                case RenderMode.ScreenSpaceOverlay:
                    return (x, duration, snapping) => target.DOMoveX(x, duration, snapping);
                case RenderMode.ScreenSpaceCamera:
                    return (x, duration, snapping) => target.DOLocalMoveX(x, duration, snapping);
                default:
                    throw new NotSupportedException("Render mode not supported.");
            }
        }
    }
}
