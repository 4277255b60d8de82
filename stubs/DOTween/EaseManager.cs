// Stand-in for DG.Tweening.Core.Easing.EaseManager (DOTween): the standard easing formulas
// (Sine, Quad, Cubic, Quart, Quint, Expo, Circ, Back, Elastic, Bounce).
using System;

namespace DG.Tweening.Core.Easing
{
    public static class EaseManager
    {
        private const float HalfPi = MathF.PI / 2f;
        private const float TwoPi = MathF.PI * 2f;

        /// <summary>
        /// Eased value for time of duration: 0 at the start, 1 at the end; Back and Elastic overshoot.
        /// overshootOrAmplitude is Back's overshoot and Elastic's amplitude; period is Elastic's
        /// period in the units of duration (0 uses 0.3 of the duration, 0.45 for InOut).
        /// </summary>
        public static float Evaluate(Ease easeType, EaseFunction customEase, float time, float duration, float overshootOrAmplitude, float period)
        {
            // Here a non-null customEase is used whatever easeType is. DOTween's EaseManager calls
            // customEase only for Ease.INTERNAL_Custom, which this stub's Ease does not have.
            if (customEase != null)
            {
                return customEase(time, duration, overshootOrAmplitude, period);
            }
            if (duration <= 0f)
            {
                return 1f;
            }
            float t = time / duration;
            float p = period / duration;
            float s = overshootOrAmplitude;
            switch (easeType)
            {
                case Ease.Linear:
                    return t;
                case Ease.InSine:
                    return 1f - MathF.Cos(t * HalfPi);
                case Ease.OutSine:
                    return MathF.Sin(t * HalfPi);
                case Ease.InOutSine:
                    return -(MathF.Cos(MathF.PI * t) - 1f) / 2f;
                case Ease.InQuad:
                    return InPower(t, 2);
                case Ease.OutQuad:
                    return OutPower(t, 2);
                case Ease.InOutQuad:
                    return InOutPower(t, 2);
                case Ease.InCubic:
                    return InPower(t, 3);
                case Ease.OutCubic:
                    return OutPower(t, 3);
                case Ease.InOutCubic:
                    return InOutPower(t, 3);
                case Ease.InQuart:
                    return InPower(t, 4);
                case Ease.OutQuart:
                    return OutPower(t, 4);
                case Ease.InOutQuart:
                    return InOutPower(t, 4);
                case Ease.InQuint:
                    return InPower(t, 5);
                case Ease.OutQuint:
                    return OutPower(t, 5);
                case Ease.InOutQuint:
                    return InOutPower(t, 5);
                case Ease.InExpo:
                    return t <= 0f ? 0f : MathF.Pow(2f, 10f * t - 10f);
                case Ease.OutExpo:
                    return t >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * t);
                case Ease.InOutExpo:
                    if (t <= 0f) return 0f;
                    if (t >= 1f) return 1f;
                    return t < 0.5f ? MathF.Pow(2f, 20f * t - 10f) / 2f : (2f - MathF.Pow(2f, -20f * t + 10f)) / 2f;
                case Ease.InCirc:
                    return 1f - MathF.Sqrt(MathF.Max(0f, 1f - t * t));
                case Ease.OutCirc:
                    return MathF.Sqrt(MathF.Max(0f, 1f - (t - 1f) * (t - 1f)));
                case Ease.InOutCirc:
                    return t < 0.5f
                        ? (1f - MathF.Sqrt(MathF.Max(0f, 1f - 4f * t * t))) / 2f
                        : (MathF.Sqrt(MathF.Max(0f, 1f - (-2f * t + 2f) * (-2f * t + 2f))) + 1f) / 2f;
                case Ease.InBack:
                    return (s + 1f) * t * t * t - s * t * t;
                case Ease.OutBack:
                {
                    float u = t - 1f;
                    return 1f + (s + 1f) * u * u * u + s * u * u;
                }
                case Ease.InOutBack:
                {
                    float s2 = s * 1.525f;
                    return t < 0.5f
                        ? (4f * t * t * ((s2 + 1f) * 2f * t - s2)) / 2f
                        : ((2f * t - 2f) * (2f * t - 2f) * ((s2 + 1f) * (2f * t - 2f) + s2) + 2f) / 2f;
                }
                case Ease.InElastic:
                    return InElastic(t, s, p > 0f ? p : 0.3f);
                case Ease.OutElastic:
                    return OutElastic(t, s, p > 0f ? p : 0.3f);
                case Ease.InOutElastic:
                {
                    float pp = p > 0f ? p : 0.45f;
                    return t < 0.5f ? InElastic(2f * t, s, pp) / 2f : 0.5f + OutElastic(2f * t - 1f, s, pp) / 2f;
                }
                case Ease.InBounce:
                    return 1f - OutBounce(1f - t);
                case Ease.OutBounce:
                    return OutBounce(t);
                case Ease.InOutBounce:
                    return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) / 2f : (1f + OutBounce(2f * t - 1f)) / 2f;
                // DOTween's EaseManager falls back to OutQuad for values not listed instead of
                // throwing.
                default:
                    throw new ArgumentOutOfRangeException(nameof(easeType), easeType, null);
            }
        }

        private static float InPower(float t, int power)
        {
            return MathF.Pow(t, power);
        }

        private static float OutPower(float t, int power)
        {
            return 1f - MathF.Pow(1f - t, power);
        }

        private static float InOutPower(float t, int power)
        {
            return t < 0.5f
                ? MathF.Pow(2f, power - 1) * MathF.Pow(t, power)
                : 1f - MathF.Pow(-2f * t + 2f, power) / 2f;
        }

        // Elastic with amplitude a (at least 1) and period p, both relative to a duration of 1.
        private static float ElasticShift(ref float a, float p)
        {
            if (a < 1f)
            {
                a = 1f;
                return p / 4f;
            }
            return p / TwoPi * MathF.Asin(1f / a);
        }

        private static float InElastic(float t, float a, float p)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            float shift = ElasticShift(ref a, p);
            float u = t - 1f;
            return -(a * MathF.Pow(2f, 10f * u) * MathF.Sin((u - shift) * TwoPi / p));
        }

        private static float OutElastic(float t, float a, float p)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            float shift = ElasticShift(ref a, p);
            return a * MathF.Pow(2f, -10f * t) * MathF.Sin((t - shift) * TwoPi / p) + 1f;
        }

        private static float OutBounce(float t)
        {
            const float n = 7.5625f;
            const float d = 2.75f;
            if (t < 1f / d)
            {
                return n * t * t;
            }
            if (t < 2f / d)
            {
                t -= 1.5f / d;
                return n * t * t + 0.75f;
            }
            if (t < 2.5f / d)
            {
                t -= 2.25f / d;
                return n * t * t + 0.9375f;
            }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
