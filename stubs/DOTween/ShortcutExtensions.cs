// Stand-in for DOTween's ShortcutExtensions (DG.Tweening): tweens on Transform, Camera and Material
// that read their start value from the target when they start and set the property each frame, and
// the target-wide DOKill/DOPause/DOPlay/DORestart.
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    internal static class Shortcuts
    {
        internal static Tweener Float(object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration, bool snapping = false)
        {
            var tween = new ValueTweener<float>(getter, setter, endValue, duration, ValuePlugins.Float);
            tween.plugOptions.snapping = snapping;
            return tween.SetTarget(target);
        }

        internal static Tweener Vector2(object target, DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration, bool snapping = false)
        {
            var tween = new ValueTweener<Vector2>(getter, setter, endValue, duration, ValuePlugins.Vector2);
            tween.plugOptions.snapping = snapping;
            return tween.SetTarget(target);
        }

        internal static Tweener Vector3(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, bool snapping = false)
        {
            var tween = new ValueTweener<Vector3>(getter, setter, endValue, duration, ValuePlugins.Vector3);
            tween.plugOptions.snapping = snapping;
            return tween.SetTarget(target);
        }

        internal static Tweener Color(object target, DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return new ValueTweener<Color>(getter, setter, endValue, duration, ValuePlugins.Color).SetTarget(target);
        }

        /// <summary>Tweens the alpha of the colour, leaving its other channels as they are.</summary>
        internal static Tweener Alpha(object target, DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            return Float(target, () => getter().a, a =>
            {
                var c = getter();
                c.a = a;
                setter(c);
            }, endValue, duration);
        }

        internal static Tweener Punch(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 punch, float duration, int vibrato, float elasticity)
        {
            return new PunchTweener(getter, setter, punch, duration, vibrato, elasticity).SetTarget(target);
        }

        internal static int ForTarget(object target, System.Action<Tween> action)
        {
            var tweens = TweenManager.WithTarget(target);
            foreach (var tween in tweens)
            {
                action(tween);
            }
            // This returns every tween WithTarget gives, whether or not the action changed it,
            // where DOTween counts only the tweens actually killed, paused, played or restarted.
            return tweens.Count;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) => Axis(target, false, 0, endValue, duration, snapping);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) => Axis(target, false, 1, endValue, duration, snapping);

        public static Tweener DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false) => Axis(target, false, 2, endValue, duration, snapping);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Shortcuts.Vector3(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) => Axis(target, true, 0, endValue, duration, snapping);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) => Axis(target, true, 1, endValue, duration, snapping);

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false) => Axis(target, true, 2, endValue, duration, snapping);

        // Tweens one axis (0 x, 1 y, 2 z) of the world or local position, leaving the other two as they are.
        private static Tweener Axis(Transform target, bool local, int axis, float endValue, float duration, bool snapping)
        {
            Vector3 Get() => local ? target.localPosition : target.position;
            return Shortcuts.Float(target, () => axis == 0 ? Get().x : axis == 1 ? Get().y : Get().z, value =>
            {
                Vector3 p = Get();
                if (axis == 0)
                    p.x = value;
                else if (axis == 1)
                    p.y = value;
                else
                    p.z = value;
                if (local)
                    target.localPosition = p;
                else
                    target.position = p;
            }, endValue, duration, snapping);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Shortcuts.Vector3(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return new RotationTweener(() => target.rotation, q => target.rotation = q, endValue, duration, mode).SetTarget(target);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return new RotationTweener(() => target.localRotation, q => target.localRotation = q, endValue, duration, mode).SetTarget(target);
        }

        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return Shortcuts.Punch(target, () => target.localPosition, v => target.localPosition = v, punch, duration, vibrato, elasticity);
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return Shortcuts.Punch(target, () => target.localScale, v => target.localScale = v, punch, duration, vibrato, elasticity);
        }

        /// <summary>Punches the local rotation, in euler angles.</summary>
        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return Shortcuts.Punch(target, () => target.localRotation.eulerAngles, v => target.localRotation = Quaternion.Euler(v.x, v.y, v.z), punch, duration, vibrato, elasticity);
        }

        public static Tweener DOOrthoSize(this Camera target, float endValue, float duration)
        {
            return Shortcuts.Float(target, () => target.orthographicSize, v => target.orthographicSize = v, endValue, duration);
        }

        public static Tweener DOColor(this Material target, Color endValue, float duration)
        {
            return Shortcuts.Color(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOFade(this Material target, float endValue, float duration)
        {
            return Shortcuts.Alpha(target, () => target.color, c => target.color = c, endValue, duration);
        }

        /// <summary>Kills the running tweens whose target is target; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return Shortcuts.ForTarget(target, t => t.Kill(complete));
        }

        public static int DOKill(this Material target, bool complete = false)
        {
            return Shortcuts.ForTarget(target, t => t.Kill(complete));
        }

        public static int DOPause(this Component target)
        {
            return Shortcuts.ForTarget(target, t => t.DoPause());
        }

        public static int DOPlay(this Component target)
        {
            return Shortcuts.ForTarget(target, t => t.DoPlay());
        }

        /// <summary>Restarts the tweens whose target is target from their start, delay included.</summary>
        public static int DORestart(this Component target)
        {
            return Shortcuts.ForTarget(target, t => t.DoRestart());
        }
    }
}
