// Stand-in for UnityEngine.AnimationCurve, Keyframe and WrapMode (Unity core maths): a curve of keys
// evaluated as Unity does, cubic Hermite between neighbouring keys using their tangents, held at the
// end values outside the keyed range; serialised as its fields keys, preWrapMode, postWrapMode.
using System;

namespace UnityEngine
{
    public enum WrapMode
    {
        ClampForever = 8
    }

    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value)
            : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        // Before the first and after the last key the curve holds the end value (Default and
        // ClampForever both do that for curves).
        public WrapMode preWrapMode;
        public WrapMode postWrapMode;

        // Used when a curve is read from serialized data.
        public AnimationCurve()
        {
            keys = new Keyframe[0];
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys ?? new Keyframe[0];
        }

        public float Evaluate(float time)
        {
            var ordered = OrderedKeys();
            if (ordered.Length == 0)
            {
                return 0f;
            }
            var first = ordered[0];
            var last = ordered[ordered.Length - 1];
            if (ordered.Length == 1 || time <= first.time)
            {
                return first.value;
            }
            if (time >= last.time)
            {
                return last.value;
            }

            var index = 0;
            while (index < ordered.Length - 2 && time >= ordered[index + 1].time)
            {
                index++;
            }
            var from = ordered[index];
            var to = ordered[index + 1];
            var span = to.time - from.time;
            if (span <= 0f)
            {
                return to.value;
            }
            // An infinite tangent marks a stepped (constant) segment.
            if (float.IsInfinity(from.outTangent) || float.IsInfinity(to.inTangent))
            {
                return from.value;
            }

            var s = (time - from.time) / span;
            var s2 = s * s;
            var s3 = s2 * s;
            var h00 = 2f * s3 - 3f * s2 + 1f;
            var h10 = s3 - 2f * s2 + s;
            var h01 = -2f * s3 + 3f * s2;
            var h11 = s3 - s2;
            return h00 * from.value + h10 * from.outTangent * span + h01 * to.value + h11 * to.inTangent * span;
        }

        // The keys in time order (data may list them unsorted).
        private Keyframe[] OrderedKeys()
        {
            if (keys == null)
            {
                return new Keyframe[0];
            }
            for (var i = 1; i < keys.Length; i++)
            {
                if (keys[i].time < keys[i - 1].time)
                {
                    var sorted = (Keyframe[])keys.Clone();
                    Array.Sort(sorted, (a, b) => a.time.CompareTo(b.time));
                    return sorted;
                }
            }
            return keys;
        }
    }
}
