// Stand-in for UnityEngine.Quaternion (Unity core maths): a unit quaternion with real rotation maths,
// Unity's Euler order (Z, then X, then Y) and left-handed axes; serialised as its fields x, y, z, w.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine
{
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        // Euler angles in degrees, each in 0..360, such that Euler(eulerAngles) gives this rotation.
        [JsonIgnore]
        public Vector3 eulerAngles
        {
            get
            {
                // Rotation matrix elements needed for R = Ry * Rx * Rz, in double on the
                // normalised quaternion so that poles come out clean.
                double qx = x, qy = y, qz = z, qw = w;
                var norm = Math.Sqrt(qx * qx + qy * qy + qz * qz + qw * qw);
                if (norm > 0d)
                {
                    qx /= norm;
                    qy /= norm;
                    qz /= norm;
                    qw /= norm;
                }
                var m00 = 1d - 2d * (qy * qy + qz * qz);
                var m02 = 2d * (qx * qz + qy * qw);
                var m10 = 2d * (qx * qy + qz * qw);
                var m11 = 1d - 2d * (qx * qx + qz * qz);
                var m12 = 2d * (qy * qz - qx * qw);
                var m20 = 2d * (qx * qz - qy * qw);
                var m22 = 1d - 2d * (qx * qx + qy * qy);

                var cosX = Math.Sqrt(m02 * m02 + m22 * m22);
                var ax = Math.Atan2(-m12, cosX);
                double ay;
                double az;
                if (cosX > 1E-6d)
                {
                    ay = Math.Atan2(m02, m22);
                    az = Math.Atan2(m10, m11);
                }
                else
                {
                    // Gimbal lock: roll folds into yaw.
                    ay = Math.Atan2(-m20, m00);
                    az = 0d;
                }
                return new Vector3(WrapDegrees(ax), WrapDegrees(ay), WrapDegrees(az));
            }
        }

        private static float WrapDegrees(double radians)
        {
            var degrees = (float)(radians * (180d / Math.PI));
            degrees %= 360f;
            if (degrees < 0f)
            {
                degrees += 360f;
            }
            // Adding zero turns -0 into 0.
            return degrees >= 360f ? 0f : degrees + 0f;
        }

        // Rotates z degrees around z, then x degrees around x, then y degrees around y.
        public static Quaternion Euler(float x, float y, float z)
        {
            var qx = AxisRotation(new Vector3(1f, 0f, 0f), x);
            var qy = AxisRotation(new Vector3(0f, 1f, 0f), y);
            var qz = AxisRotation(new Vector3(0f, 0f, 1f), z);
            return qy * qx * qz;
        }

        public static Quaternion Euler(Vector3 euler)
        {
            return Euler(euler.x, euler.y, euler.z);
        }

        private static Quaternion AxisRotation(Vector3 unitAxis, float degrees)
        {
            var half = degrees * Mathf.Deg2Rad * 0.5f;
            var s = (float)Math.Sin(half);
            return new Quaternion(unitAxis.x * s, unitAxis.y * s, unitAxis.z * s, (float)Math.Cos(half));
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            var n = axis.normalized;
            var half = angle * Mathf.Deg2Rad * 0.5f;
            var sin = (float)Math.Sin(half);
            return new Quaternion(n.x * sin, n.y * sin, n.z * sin, (float)Math.Cos(half));
        }

        public static Quaternion LookRotation(Vector3 forward)
        {
            return LookRotation(forward, Vector3.up);
        }

        // Rotation whose z axis points along forward and whose y axis leans towards upwards.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            var f = forward.normalized;
            if (f == Vector3.zero)
            {
                return identity;
            }
            var r = Vector3.Cross(upwards, f).normalized;
            if (r == Vector3.zero)
            {
                // forward is parallel to upwards: the shortest turn from the z axis onto forward.
                var axis = Vector3.Cross(Vector3.forward, f).normalized;
                if (axis == Vector3.zero)
                {
                    return f.z > 0f ? identity : AxisRotation(Vector3.up, 180f);
                }
                return AxisRotation(axis, Vector3.Angle(Vector3.forward, f));
            }
            var u = Vector3.Cross(f, r);
            return FromBasis(r, u, f);
        }

        // Quaternion of the rotation matrix whose columns are the given orthonormal axes.
        private static Quaternion FromBasis(Vector3 c0, Vector3 c1, Vector3 c2)
        {
            float m00 = c0.x, m10 = c0.y, m20 = c0.z;
            float m01 = c1.x, m11 = c1.y, m21 = c1.z;
            float m02 = c2.x, m12 = c2.y, m22 = c2.z;
            var trace = m00 + m11 + m22;
            Quaternion q;
            if (trace > 0f)
            {
                var s = (float)Math.Sqrt(trace + 1f) * 2f;
                q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
            }
            else if (m00 > m11 && m00 > m22)
            {
                var s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
                q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            else if (m11 > m22)
            {
                var s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
                q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            else
            {
                var s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
                q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
            }
            return q;
        }

        // The opposite rotation (the conjugate of a unit quaternion).
        public static Quaternion Inverse(Quaternion rotation)
        {
            return new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);
        }

        // Applies rhs first, then lhs.
        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            return new Quaternion(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
        }

        // Rotates point by rotation.
        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            var q = new Vector3(rotation.x, rotation.y, rotation.z);
            var t = 2f * Vector3.Cross(q, point);
            return point + rotation.w * t + Vector3.Cross(q, t);
        }

        public bool Equals(Quaternion other)
        {
            return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
        }

        public override bool Equals(object obj)
        {
            return obj is Quaternion other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y, z, w);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
        }
    }
}
