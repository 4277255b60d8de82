/*
 * Declares three enums of named options for a camera shake: which target it acts on, its amplitude
 * curve, and how amplitude varies with distance.
 */
using System;

using UnityEngine;

using ManualRandom = UnityEngine.Random;

namespace BrateLor.ParticleSystems.Demos
{
    public enum CameraShakeTarget
    {
        Position,
        Rotation,
    }

    public enum CameraShakeAmplitudeCurve
    {
        Constant,
        FadeInOut25,
        FadeInOut50,
        FadeInOut75,
    }

    public enum CameraShakeAmplitudeOverDistanceCurve
    {
        Constant,
        LinearFadeIn,
        LinearFadeOut,
    }
}
