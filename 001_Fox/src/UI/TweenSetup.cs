/*
 * Holds serializable tween parameters that are set in the inspector or built in code: timing,
 * easing, vibrato, looping, and float, Vector2 and Vector3 values. Each value setter returns the
 * same instance, so calls can be chained after the constructor.
 */
namespace Fox.UI
{
    using System;
    using DG.Tweening;
    using JetBrains.Annotations;
    using UnityEngine;
    using UnityEngine.Serialization;

    [Serializable]
    public class TweenSetup
    {
        /// <summary>
        /// FormerlySerializedAs keeps data that was saved under the old multiplier field names.
        /// </summary>
        [FormerlySerializedAs("_floatMultiplier"),UsedImplicitly]
        [SerializeField] private float _floatValue;
        [FormerlySerializedAs("_vector2Multiplier"),UsedImplicitly]
        [SerializeField] private Vector2 _vector2Value;
        [FormerlySerializedAs("_vector3Multiplier"),UsedImplicitly]
        [SerializeField] private Vector3 _vector3Value;

        [UsedImplicitly]
        [SerializeField] private float _delay;
        [UsedImplicitly]
        [SerializeField] private float _duration = 1;
        [UsedImplicitly]
        [SerializeField] private Ease _ease = Ease.Linear;
        [UsedImplicitly]
        [SerializeField] private int _vibrato = 10;
        [UsedImplicitly]
        [SerializeField] private int _loopCount = 1;
        [UsedImplicitly]
        [SerializeField] private LoopType _loop = LoopType.Yoyo;

        public float Delay => _delay;
        public float Duration { get => _duration;
            set => _duration = value;
        }
        public Ease Ease => _ease;
        public int Vibrato => _vibrato;
        public LoopType Loop => _loop;
        public int LoopCount => _loopCount;
        public Vector3 Vector3Value => _vector3Value;
        public Vector2 Vector2Value => _vector2Value;
        public float FloatValue => _floatValue;
        /// <summary>
        /// Example: a duration of 0.5 with a delay of 0.25 gives 0.75.
        /// </summary>
        public float TotalDuration => _duration + _delay;

        /// <summary>
        /// Vibrato, loop type and the three values are not parameters here. Vibrato and loop type
        /// keep their initializers, 10 and Yoyo, and the values stay zero.
        /// </summary>
        public TweenSetup(float duration = 1, Ease ease = Ease.Linear, float delay = 0f, int loops = 1)
        {
            _ease = ease;
            _duration = duration;
            _delay = delay;
            _loopCount = loops;
        }

        /// <summary>
        /// Example chain: new TweenSetup(0.3f).SetVector3(Vector3.one).SetFloat(2f).
        /// </summary>
        public TweenSetup SetVector3(Vector3 value)
        {
            _vector3Value = value;
            return this;
        }
        public TweenSetup SetVector2(Vector2 value)
        {
            _vector2Value = value;
            return this;
        }
        
        public TweenSetup SetFloat(float value)
        {
            _floatValue = value;
            return this;
        }
    }
}
