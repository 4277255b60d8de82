// Stand-in for UnityEngine.Rect and UnityEngine.Bounds (Unity core maths): a 2D rectangle (x, y,
// width, height) and an axis-aligned box (center, extents) with their corner and overlap maths.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine
{
    public struct Rect : IEquatable<Rect>
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Unity's xMin is simply x and its xMax is x + width, even when width is negative. This
        /// stub sorts the two edges instead: with x 10 and width -4 it gives xMin 6 and xMax 10,
        /// where Unity gives 10 and 6. yMin and yMax work the same way. So Contains here accepts
        /// points inside a negative-size rect, where Unity's always rejects them.
        /// </summary>
        [JsonIgnore]
        public float xMin => Math.Min(x, x + width);

        [JsonIgnore]
        public float xMax => Math.Max(x, x + width);

        [JsonIgnore]
        public float yMin => Math.Min(y, y + height);

        [JsonIgnore]
        public float yMax => Math.Max(y, y + height);

        [JsonIgnore]
        public Vector2 min => new Vector2(xMin, yMin);

        [JsonIgnore]
        public Vector2 max => new Vector2(xMax, yMax);

        [JsonIgnore]
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);

        [JsonIgnore]
        public Vector2 size => new Vector2(width, height);

        // True when the point's x and y lie inside; the max edges are outside, as Unity's.
        public bool Contains(Vector3 point)
        {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        public bool Equals(Rect other)
        {
            return x.Equals(other.x) && y.Equals(other.y) && width.Equals(other.width) && height.Equals(other.height);
        }

        public override bool Equals(object obj)
        {
            return obj is Rect other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y, width, height);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})",
                x, y, width, height);
        }
    }

    public struct Bounds : IEquatable<Bounds>
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        [JsonIgnore]
        public Vector3 size
        {
            get => extents * 2f;
            set => extents = value * 0.5f;
        }

        [JsonIgnore]
        public Vector3 min => center - extents;

        [JsonIgnore]
        public Vector3 max => center + extents;

        // Grows the box to hold the other box as well.
        public void Encapsulate(Bounds bounds)
        {
            var lo = min;
            var hi = max;
            var otherLo = bounds.min;
            var otherHi = bounds.max;
            lo = new Vector3(Math.Min(lo.x, otherLo.x), Math.Min(lo.y, otherLo.y), Math.Min(lo.z, otherLo.z));
            hi = new Vector3(Math.Max(hi.x, otherHi.x), Math.Max(hi.y, otherHi.y), Math.Max(hi.z, otherHi.z));
            extents = (hi - lo) * 0.5f;
            center = lo + extents;
        }

        // True when the two boxes overlap or touch on every axis.
        public bool Intersects(Bounds bounds)
        {
            var lo = min;
            var hi = max;
            var otherLo = bounds.min;
            var otherHi = bounds.max;
            return lo.x <= otherHi.x && hi.x >= otherLo.x
                && lo.y <= otherHi.y && hi.y >= otherLo.y
                && lo.z <= otherHi.z && hi.z >= otherLo.z;
        }

        public bool Equals(Bounds other)
        {
            return center.Equals(other.center) && extents.Equals(other.extents);
        }

        public override bool Equals(object obj)
        {
            return obj is Bounds other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(center, extents);
        }

        public override string ToString()
        {
            return "Center: " + center + ", Extents: " + extents;
        }
    }
}
