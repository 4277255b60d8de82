using System;
using UnityEngine;

namespace Fox.Helpers
{
    /// <summary>
    /// A range of floats set in the inspector.
    /// </summary>
    [Serializable]
    public class FloatRange
    {
        [SerializeField] private float _min;
        [SerializeField] private float _max;

        public FloatRange(float min, float max)
        {
            _min = min;
            _max = max;
        }

        public float Min => _min;

        public float Max => _max;
    }
}
