// Stand-in for DG.Tweening.DOTween and DOVirtual (DOTween): generic value tweens, sequences and
// delayed calls.
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new ValueTweener<float>(getter, setter, endValue, duration, ValuePlugins.Float);
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return new ValueTweener<int>(getter, setter, endValue, duration, ValuePlugins.Int);
        }

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return new ValueTweener<Vector2>(getter, setter, endValue, duration, ValuePlugins.Vector2);
        }

        /// <summary>A virtual tween: calls setter with the value eased from startValue to endValue.</summary>
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return new ValueTweener<float>(setter, startValue, endValue, duration, ValuePlugins.Float);
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }
    }

    public static class DOVirtual
    {
        /// <summary>Calls callback after delay seconds (real time when ignoreTimeScale).</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            Sequence sequence = DOTween.Sequence();
            sequence.AppendInterval(delay).OnComplete(callback);
            sequence.isIndependentUpdate = ignoreTimeScale;
            return sequence;
        }
    }
}
