// Stand-in for DOTween's update loop (DG.Tweening.Core): keeps the running tweens and advances them
// once a frame from UnityEngine.PlayerLoop.LateTick with Time.deltaTime (Time.unscaledDeltaTime for
// tweens that ignore time scale).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
    internal static class TweenManager
    {
        private static readonly List<Tween> Tweens = new List<Tween>();

        static TweenManager()
        {
            PlayerLoop.LateTick += Update;
        }

        internal static void Add(Tween tween)
        {
            Tweens.Add(tween);
        }

        private static void Update()
        {
            float deltaTime = Time.deltaTime;
            float unscaledDeltaTime = Time.unscaledDeltaTime;
            // Tweens made by callbacks during this frame start on the next one.
            foreach (var tween in Tweens.ToArray())
            {
                if (!tween.active || tween.isSequenced)
                {
                    continue;
                }
                try
                {
                    tween.Update(tween.isIndependentUpdate ? unscaledDeltaTime : deltaTime);
                }
                catch (Exception exception)
                {
                    Debug.LogWarning("DOTween: a tween was killed after an error in its update or callbacks: " + exception);
                    tween.Kill();
                }
            }
            Tweens.RemoveAll(tween => !tween.active || tween.isSequenced);
        }

        // The running tweens (not those inside a Sequence) whose target is target.
        internal static List<Tween> WithTarget(object target)
        {
            var found = new List<Tween>();
            if (target == null)
            {
                return found;
            }
            foreach (var tween in Tweens)
            {
                if (tween.active && !tween.isSequenced && ReferenceEquals(tween.target, target))
                {
                    found.Add(tween);
                }
            }
            return found;
        }
    }
}
