/*
 * Extension helpers for Unity Vector3 and Vector2: single-axis rotations, copying or editing one
 * component, mapping between 3D positions and a 2D ground plane, screen fractions and frame-scaled
 * interpolation. Each method stands alone with no shared state. Because vectors are structs,
 * returned vectors leave the caller's value untouched; only the Set methods, taking a ref, change
 * it.
 */
using UnityEngine;
namespace Fox.Extensions
{
    public static class Vector3Extensions
    {
        /// <summary>
        /// Angle is in radians, as it goes straight to Mathf.Sin; x stays and y, z rotate from the
        /// saved ty and tz so the first write does not feed the second.
        /// </summary>
        public static Vector3 RotateX(this Vector3 v, float angle)
        {
            var sin = Mathf.Sin(angle);
            var cos = Mathf.Cos(angle);
            var ty = v.y;
            var tz = v.z;
            v.y = (cos * ty) - (sin * tz);
            v.z = (cos * tz) + (sin * ty);

            return v;
        }
 
        public static Vector3 RotateY(this Vector3 v, float angle)
        {
            var sin = Mathf.Sin(angle);
            var cos = Mathf.Cos(angle);
            var tx = v.x;
            var tz = v.z;
            // Example: (1, 0, 0) at angle π/2 gives about x = 0, z = −1.
            v.x = (cos * tx) + (sin * tz);
            v.z = (cos * tz) - (sin * tx);

            return v;
        }
 
        public static Vector3 RotateZ(this Vector3 v, float angle)
        {
            var sin = Mathf.Sin(angle);
            var cos = Mathf.Cos(angle);
            var tx = v.x;
            var ty = v.y;
            v.x = (cos * tx) - (sin * ty);
            v.y = (cos * ty) + (sin * tx);

            return v;
        }
        
        public static Vector3 ReplaceX(this Vector3 inputVector, float newX)
        {
            return new Vector3(newX, inputVector.y, inputVector.z);
        }

        public static Vector3 ReplaceY(this Vector3 inputVector, float newY)
        {
            return new Vector3(inputVector.x, newY, inputVector.z);
        }

        public static Vector3 ReplaceZ(this Vector3 inputVector, float newZ)
        {
            return new Vector3(inputVector.x, inputVector.y, newZ);
        }

        public static Vector2 ReplaceX(this Vector2 inputVector, float newX)
        {
            return new Vector2(newX, inputVector.y);
        }

        public static Vector2 ReplaceY(this Vector2 inputVector, float newY)
        {
            return new Vector2(inputVector.x, newY);
        }
        
        /// <summary>
        /// The vector comes by ref, so the caller's own variable changes, unlike ReplaceX which
        /// returns a copy.
        /// </summary>
        public static void SetX(this ref Vector3 inputVector, float newX)
        {
            inputVector.Set(newX, inputVector.y, inputVector.z);
        }

        public static void SetY(this ref Vector3 inputVector, float newY)
        {
            inputVector.Set(inputVector.x, newY, inputVector.z);
        }

        public static void SetZ(this ref Vector3 inputVector, float newZ)
        {
            inputVector.Set(inputVector.x, inputVector.y, newZ);
        }
        
        /// <summary>
        /// Project 3D world space to a 2D plane. 
        /// </summary>
        public static Vector2 ToGroundPlane(this Vector3 v)
        {
            // Height y is dropped and world z becomes the 2D y; FromGroundPlane reverses this with
            // a chosen height.
            return new Vector2(v.x, v.z);
        }

        public static Vector3 FromGroundPlane(this Vector2 v, float y = 0f)
        {
            return new Vector3(v.x, y, v.y);
        }

        public static Vector3 Create(float value)
        {
            return new Vector3(value, value, value);
        }

        public static Vector3 FromUISpace(this Vector3 vector)
        {
            // (960, 540) on a 1920×1080 screen gives (0.5, 0.5, 0); z is discarded.
            return new Vector3(vector.x / Screen.width, vector.y / Screen.height, 0);
        }

        public static Vector3 OptionalLerp(this Vector3 inputVector, Vector3 target, float speed, bool isMultiplier = true)
        {
            // Speed of zero or less snaps to target; otherwise deltaTime is multiplied or divided
            // by speed, so deltaTime 0.02 and speed 5 give t = 0.1 or 0.004, which Lerp clamps to
            // [0, 1].
            return isMultiplier ? 
                speed > 0 ? Vector3.Lerp(inputVector, target, Time.deltaTime * speed) : target :
                speed > 0 ? Vector3.Lerp(inputVector, target, Time.deltaTime / speed) : target;
        }
        
        public static string ToDetailedString(this Vector3 input)
        {
            return $"{input.x}, {input.y}, {input.z}";
        }
        
        /// <summary>
        /// Degrees become radians and x, y rotate; returning converts to Vector2 and drops z, so
        /// (1, 0, 5) at 90 gives about (0, 1).
        /// </summary>
        public static Vector2 Rotate(this Vector3 v, float degrees) {
            var sin = Mathf.Sin(degrees * Mathf.Deg2Rad);
            var cos = Mathf.Cos(degrees * Mathf.Deg2Rad);
            var tx = v.x;
            var ty = v.y;
            v.x = (cos * tx) - (sin * ty);
            v.y = (sin * tx) + (cos * ty);
            return v;
        }
    }
}
