using System;
using UnityEngine;

namespace Fox.Helpers
{
    /// <summary>
    /// A whole-number range set in the inspector, both ends included.
    /// </summary>
    [Serializable]
    public class IntRange
    {
        [SerializeField] private int _min;
        [SerializeField] private int _max;

        public int Min => _min;

        /// <summary>
        /// The middle of the range, e.g. 2 to 5 gives 3.5.
        /// </summary>
        public float Average => (_min + _max) / 2f;

        /// <summary>
        /// Max less Min.
        /// </summary>
        public int Span => _max - _min;
    }
}
