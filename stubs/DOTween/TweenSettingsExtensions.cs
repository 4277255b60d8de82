// Stand-in for DOTween's TweenSettingsExtensions and TweenExtensions (DG.Tweening): the chained
// settings (ease, delay, loops, relative, from, target, callbacks), Sequence building, and queries.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.active)
            {
                t.easeType = ease;
                t.easeCurve = null;
            }
            return t;
        }

        /// <summary>Eases with curve, evaluated from 0 (start) to 1 (end).</summary>
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            if (t != null && t.active)
            {
                t.easeCurve = animCurve;
            }
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && t.active && !t.creationLocked)
            {
                t.delay = delay;
            }
            return t;
        }

        /// <summary>Plays loops times (-1 forever).</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            if (t != null && t.active && !t.creationLocked)
            {
                t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
                t.loopType = loopType;
            }
            return t;
        }

        /// <summary>The end value counts from the start value (start + end).</summary>
        public static T SetRelative<T>(this T t) where T : Tween
        {
            if (t != null && t.active && !t.creationLocked)
            {
                t.isRelative = true;
            }
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null && t.active)
            {
                t.target = target;
            }
            return t;
        }

        /// <summary>
        /// Runs from the end value (or the current value plus it, when isRelative) to the current
        /// value; the target jumps to the from value at once.
        /// </summary>
        public static Tweener From(this Tweener t, bool isRelative = false)
        {
            if (t != null && t.active && !t.creationLocked)
            {
                t.SetFrom(isRelative);
            }
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
            {
                t.onStart = action;
            }
            return t;
        }

        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
            {
                t.onPlay = action;
            }
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
            {
                t.onUpdate = action;
            }
            return t;
        }

        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
            {
                t.onStepComplete = action;
            }
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
            {
                t.onComplete = action;
            }
            return t;
        }

        /// <summary>
        /// Adds t at the end of the sequence. A sequence that has started or was killed takes no
        /// more tweens: t then runs on its own.
        /// </summary>
        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s != null && s.CanAdd(t))
            {
                s.Add(t, s.duration);
            }
            return s;
        }

        /// <summary>Adds t at the same time as the tween or interval added last.</summary>
        public static Sequence Join(this Sequence s, Tween t)
        {
            if (s != null && s.CanAdd(t))
            {
                s.Add(t, s.LastInsertTime);
            }
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s != null && s.active && !s.creationLocked)
            {
                s.AddInterval(interval);
            }
            return s;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>True while the tween exists and has not been killed.</summary>
        public static bool IsActive(this Tween t)
        {
            return t != null && t.active;
        }

        /// <summary>Resumes a paused tween (nothing for null or killed tweens).</summary>
        public static T Play<T>(this T t) where T : Tween
        {
            t?.DoPlay();
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            t?.DoPause();
            return t;
        }

        public static float Delay(this Tween t)
        {
            return t != null && t.active ? t.delay : 0f;
        }
    }
}
