/*
 * Spawns pickup particles, either as a single prefab dropped at a point or as a trail prefab that
 * flies from a start point toward a target and is then destroyed. A DOTween float tween from 0 to
 * 1 over the lifetime drives the flight. Each update eases x, y and z separately, so a different
 * horizontal and vertical ease bends the path into a curve. The target position is read again on
 * every update, so the particle follows a moving target.
 */
using System;
using DG.Tweening;
using DG.Tweening.Core.Easing;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Valdaro.Visuals
{
    /// <summary>
    /// Helper class for launching collectible particles.
    /// </summary>
    public static class PickupParticles
    {
        /// <summary>
        /// Selects the pair of eases in CalculateEaseTypes; Linear gives a straight line, and the
        /// other two make one axis lead the other.
        /// </summary>
        public enum MovementType
        {
            Linear,
            AcrossThenVertical,
            VerticalThenAcross,
        }

        /// <summary>
        /// Throws if the trail, its prefab or the target is null. particleLifetime sets the tween
        /// duration and, plus 0.05 seconds, when the object is destroyed. A parent, when given,
        /// keeps the spawn world position.
        /// </summary>
        public static void SpawnParticleTrail(Trail trail, Vector3 startLocation, Transform target, float particleLifetime, Transform parent = null)
        {
            if (trail == null || trail.Prefab == null)
            {
                throw new System.Exception("ParticleTrailSpawner cannot spawn a null trail.");
            }
            
            if (target == null)
            {
                throw new System.Exception("ParticleTrailSpawner cannot target a null transform.");
            }
            
            GameObject particle = Object.Instantiate(trail.Prefab, startLocation, Quaternion.identity);

            if (parent != null)
            {
                particle.transform.SetParent(parent, true);
            }

            CalculateEaseTypes(trail.Movement, out Ease vertical, out Ease horizontal);
            
            //https://easings.net/
            DOTween.To(interpolator =>
            {
                // Aims at a point 0.45 units in front of the target along the main camera's
                // forward axis, recomputed each update.
                Vector3 offset = Camera.main.transform.forward * 0.45f;
                // Converts the 0 to 1 tween value back to seconds, because EaseManager.Evaluate
                // takes elapsed time and duration; with a lifetime of 2 and an interpolator of
                // 0.5, t is 1.
                float t = interpolator * particleLifetime;
                float x = EaseManager.Evaluate(horizontal, null, t, particleLifetime, 0.0f, 0.0f);
                float y = EaseManager.Evaluate(vertical, null, t, particleLifetime, 0.0f, 0.0f);
                // Depth always eases with InQuint, so the particle barely changes depth at first
                // and closes that gap near the end.
                float z = EaseManager.Evaluate(Ease.InQuint, null, t, particleLifetime, 0.0f, 0.0f);
                
                particle.transform.position = new Vector3(
                    Mathf.Lerp(startLocation.x, target.position.x + offset.x, x),
                    Mathf.Lerp(startLocation.y, target.position.y + offset.y, y),
                    Mathf.Lerp(startLocation.z, target.position.z + offset.z, z));
            }, 0.0f, 1f, particleLifetime);

            // Destruction is scheduled separately from the tween, 0.05 seconds after the tween
            // should finish.
            Object.Destroy(particle, particleLifetime + 0.05f);
        }
        
        private static void CalculateEaseTypes(MovementType movement, out Ease vertical, out Ease horizontal)
        {
            switch (movement)
            {
                //https://easings.net/
                case MovementType.Linear:
                    vertical = Ease.Linear;
                    horizontal = Ease.Linear;
                    break;
                // Horizontal eases out and vertical eases in, so the particle moves sideways first
                // and changes height late.
                case MovementType.AcrossThenVertical:
                    vertical = Ease.InSine;
                    horizontal = Ease.OutSine;
                    break;
                // Vertical moves at constant speed while horizontal starts slowly, so the vertical
                // motion leads.
                case MovementType.VerticalThenAcross:
                    vertical = Ease.Linear;
                    horizontal = Ease.InSine;
                    break;
                // Values outside the enum throw rather than fall back to a default path.
                default:
                    throw new ArgumentOutOfRangeException(nameof(movement), movement, null);
            }
        }

        /// <summary>
        /// Instantiates with no rotation; nothing here destroys the instance.
        /// </summary>
        public static void SpawnCollectParticle(GameObject prefab, Vector3 startLocation)
        {
            Object.Instantiate(prefab, startLocation, Quaternion.identity);
        }
    }

    /// <summary>
    /// Inspector-editable pairing of a particle prefab with the path shape that SpawnParticleTrail
    /// uses.
    /// </summary>
    [Serializable]
    public class Trail
    {
        public GameObject Prefab;
        public PickupParticles.MovementType Movement;
    }
}
