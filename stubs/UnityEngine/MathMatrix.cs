// Stand-in for UnityEngine.Matrix4x4 (Unity core maths): a 4x4 float matrix (mRowColumn fields,
// column-major index order as Unity's) with TRS, OpenGL-style projections and point transforms.
using System;

namespace UnityEngine
{
    public struct Matrix4x4 : IEquatable<Matrix4x4>
    {
        public float m00;
        public float m10;
        public float m20;
        public float m30;
        public float m01;
        public float m11;
        public float m21;
        public float m31;
        public float m02;
        public float m12;
        public float m22;
        public float m32;
        public float m03;
        public float m13;
        public float m23;
        public float m33;

        // Column-major, as Unity: index = row + column * 4.
        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return m00;
                    case 1: return m10;
                    case 2: return m20;
                    case 3: return m30;
                    case 4: return m01;
                    case 5: return m11;
                    case 6: return m21;
                    case 7: return m31;
                    case 8: return m02;
                    case 9: return m12;
                    case 10: return m22;
                    case 11: return m32;
                    case 12: return m03;
                    case 13: return m13;
                    case 14: return m23;
                    case 15: return m33;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: m00 = value; break;
                    case 1: m10 = value; break;
                    case 2: m20 = value; break;
                    case 3: m30 = value; break;
                    case 4: m01 = value; break;
                    case 5: m11 = value; break;
                    case 6: m21 = value; break;
                    case 7: m31 = value; break;
                    case 8: m02 = value; break;
                    case 9: m12 = value; break;
                    case 10: m22 = value; break;
                    case 11: m32 = value; break;
                    case 12: m03 = value; break;
                    case 13: m13 = value; break;
                    case 14: m23 = value; break;
                    case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
        }

        // Translation * rotation * scale.
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            var right = q * new Vector3(s.x, 0f, 0f);
            var up = q * new Vector3(0f, s.y, 0f);
            var forward = q * new Vector3(0f, 0f, s.z);
            return new Matrix4x4
            {
                m00 = right.x, m10 = right.y, m20 = right.z,
                m01 = up.x, m11 = up.y, m21 = up.z,
                m02 = forward.x, m12 = forward.y, m22 = forward.z,
                m03 = pos.x, m13 = pos.y, m23 = pos.z,
                m33 = 1f
            };
        }

        // Orthographic projection onto clip space -1..1 (OpenGL convention).
        public static Matrix4x4 Ortho(float left, float right, float bottom, float top, float zNear, float zFar)
        {
            return new Matrix4x4
            {
                m00 = 2f / (right - left),
                m11 = 2f / (top - bottom),
                m22 = -2f / (zFar - zNear),
                m03 = -(right + left) / (right - left),
                m13 = -(top + bottom) / (top - bottom),
                m23 = -(zFar + zNear) / (zFar - zNear),
                m33 = 1f
            };
        }

        // Perspective projection; fov is the vertical field of view in degrees.
        public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
        {
            var f = 1f / (float)Math.Tan(fov * Mathf.Deg2Rad * 0.5f);
            return new Matrix4x4
            {
                m00 = f / aspect,
                m11 = f,
                m22 = (zFar + zNear) / (zNear - zFar),
                m23 = 2f * zFar * zNear / (zNear - zFar),
                m32 = -1f
            };
        }

        // Transforms a point by the rotation/scale and translation parts only.
        public Vector3 MultiplyPoint3x4(Vector3 point)
        {
            return new Vector3(
                m00 * point.x + m01 * point.y + m02 * point.z + m03,
                m10 * point.x + m11 * point.y + m12 * point.z + m13,
                m20 * point.x + m21 * point.y + m22 * point.z + m23);
        }

        public bool Equals(Matrix4x4 other)
        {
            for (var i = 0; i < 16; i++)
            {
                if (!this[i].Equals(other[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return obj is Matrix4x4 other && Equals(other);
        }

        public override int GetHashCode()
        {
            var hash = new HashCode();
            for (var i = 0; i < 16; i++)
            {
                hash.Add(this[i]);
            }
            return hash.ToHashCode();
        }
    }
}
