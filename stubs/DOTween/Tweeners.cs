// Stand-in for DOTween's value plugins (DG.Tweening, DG.Tweening.Plugins.Options): the tweens that
// read a start value through a getter when they start and write the eased value through a setter
// each frame - plain values (float, int, Vector2, Vector3, Color), rotations and punches.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Plugins.Options
{
    /// <summary>Options of a value tween: snapping rounds the written values to whole numbers.</summary>
    public struct VectorOptions
    {
        public bool snapping;
    }
}

namespace DG.Tweening
{
    internal sealed class ValuePlugin<T>
    {
        public Func<T, T, float, T> Lerp;
        public Func<T, T, T> Add;
        public Func<T, T> Snap;
    }

    internal static class ValuePlugins
    {
        internal static readonly ValuePlugin<float> Float = new ValuePlugin<float>
        {
            Lerp = (a, b, t) => a + (b - a) * t,
            Add = (a, b) => a + b,
            Snap = v => MathF.Round(v)
        };

        internal static readonly ValuePlugin<int> Int = new ValuePlugin<int>
        {
            Lerp = (a, b, t) => (int)MathF.Round(a + (b - a) * t),
            Add = (a, b) => a + b,
            Snap = v => v
        };

        internal static readonly ValuePlugin<Vector2> Vector2 = new ValuePlugin<Vector2>
        {
            Lerp = (a, b, t) => new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t),
            Add = (a, b) => new Vector2(a.x + b.x, a.y + b.y),
            Snap = v => new Vector2(MathF.Round(v.x), MathF.Round(v.y))
        };

        internal static readonly ValuePlugin<Vector3> Vector3 = new ValuePlugin<Vector3>
        {
            Lerp = (a, b, t) => new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t),
            Add = (a, b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z),
            Snap = v => new Vector3(MathF.Round(v.x), MathF.Round(v.y), MathF.Round(v.z))
        };

        internal static readonly ValuePlugin<Color> Color = new ValuePlugin<Color>
        {
            Lerp = (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t),
            Add = (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a),
            Snap = v => v
        };
    }

    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly DOGetter<T> _getter;
        private readonly DOSetter<T> _setter;
        private readonly ValuePlugin<T> _plugin;
        private readonly T _endValue;
        private T _start;
        private T _end;
        private bool _valuesSet;
        internal VectorOptions plugOptions;

        internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, ValuePlugin<T> plugin)
        {
            _getter = getter;
            _setter = setter;
            _endValue = endValue;
            _plugin = plugin;
            this.duration = Math.Max(0f, duration);
        }

        // A tween with a fixed start value (DOTween.To with a start value).
        internal ValueTweener(DOSetter<T> setter, T startValue, T endValue, float duration, ValuePlugin<T> plugin)
            : this(() => startValue, setter, endValue, duration, plugin)
        {
        }

        internal override void Startup()
        {
            if (_valuesSet)
            {
                return;
            }
            _start = _getter();
            _end = isRelative ? _plugin.Add(_start, _endValue) : _endValue;
            _valuesSet = true;
        }

        internal override void SetFrom(bool relative)
        {
            T current = _getter();
            _start = relative ? _plugin.Add(current, _endValue) : _endValue;
            _end = current;
            _valuesSet = true;
            _setter(_start);
        }

        internal override void ApplyEased(int loopIndex, float eased)
        {
            float t = loopType == LoopType.Incremental ? loopIndex + eased : eased;
            T value = _plugin.Lerp(_start, _end, t);
            if (plugOptions.snapping)
            {
                value = _plugin.Snap(value);
            }
            _setter(value);
        }
    }

    internal sealed class RotationTweener : Tweener
    {
        private readonly DOGetter<Quaternion> _getter;
        private readonly DOSetter<Quaternion> _setter;
        private readonly Vector3 _endEuler;
        private readonly RotateMode _mode;
        private Quaternion _start;
        private Quaternion _end;

        internal RotationTweener(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Vector3 endEuler, float duration, RotateMode mode)
        {
            _getter = getter;
            _setter = setter;
            _endEuler = endEuler;
            _mode = mode;
            this.duration = Math.Max(0f, duration);
        }

        internal override void Startup()
        {
            _start = _getter();
            Quaternion rotation = Quaternion.Euler(_endEuler.x, _endEuler.y, _endEuler.z);
            _end = isRelative ? Multiply(_start, rotation) : rotation;
        }

        internal override void ApplyEased(int loopIndex, float eased)
        {
            // Only LocalAxisAdd is handled on its own. Every other mode, including FastBeyond360
            // and WorldAxisAdd, falls through to the shortest-path slerp below. In DOTween,
            // FastBeyond360 turns through the full euler angles and WorldAxisAdd adds the rotation
            // around the world axes.
            if (_mode == RotateMode.LocalAxisAdd)
            {
                // Always added to the start rotation around the local axes; Incremental keeps adding.
                float t = loopType == LoopType.Incremental ? loopIndex + eased : eased;
                _setter(Multiply(_start, Quaternion.Euler(_endEuler.x * t, _endEuler.y * t, _endEuler.z * t)));
                return;
            }
            // Fast: the shortest way from the start rotation to the end rotation.
            _setter(SlerpUnclamped(_start, _end, eased));
        }

        private static Quaternion Multiply(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        private static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            float sign = 1f;
            if (dot < 0f)
            {
                dot = -dot;
                sign = -1f;
            }
            float wa;
            float wb;
            if (dot > 0.9995f)
            {
                wa = 1f - t;
                wb = t * sign;
            }
            else
            {
                float theta = MathF.Acos(Math.Min(1f, dot));
                float sinTheta = MathF.Sin(theta);
                wa = MathF.Sin((1f - t) * theta) / sinTheta;
                wb = MathF.Sin(t * theta) / sinTheta * sign;
            }
            float x = wa * a.x + wb * b.x;
            float y = wa * a.y + wb * b.y;
            float z = wa * a.z + wb * b.z;
            float w = wa * a.w + wb * b.w;
            float length = MathF.Sqrt(x * x + y * y + z * z + w * w);
            if (length <= 0f)
            {
                return b;
            }
            return new Quaternion(x / length, y / length, z / length, w / length);
        }
    }

    // Shakes a value around its start along punch: vibrato swings that die out, the backward swings
    // scaled by elasticity (0..1), ending back at the start.
    internal sealed class PunchTweener : Tweener
    {
        private readonly DOGetter<Vector3> _getter;
        private readonly DOSetter<Vector3> _setter;
        private readonly Vector3 _punch;
        private readonly int _vibrato;
        private readonly float _elasticity;
        private Vector3 _start;

        internal PunchTweener(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 punch, float duration, int vibrato, float elasticity)
        {
            _getter = getter;
            _setter = setter;
            _punch = punch;
            _vibrato = Math.Max(1, vibrato);
            _elasticity = Math.Clamp(elasticity, 0f, 1f);
            this.duration = Math.Max(0f, duration);
        }

        internal override void Startup()
        {
            _start = _getter();
        }

        internal override void ApplyEased(int loopIndex, float eased)
        {
            float amount = 0f;
            if (eased > 0f && eased < 1f)
            {
                // The swings here are a sine in which vibrato counts half-swings over the whole
                // tween, damped by 1 - eased. DOTween instead builds a list of waypoints, about
                // vibrato per second of duration, and tweens through them.
                float wave = MathF.Sin(MathF.PI * _vibrato * eased);
                if (wave < 0f)
                {
                    wave *= _elasticity;
                }
                amount = wave * (1f - eased);
            }
            _setter(new Vector3(_start.x + _punch.x * amount, _start.y + _punch.y * amount, _start.z + _punch.z * amount));
        }
    }
}
