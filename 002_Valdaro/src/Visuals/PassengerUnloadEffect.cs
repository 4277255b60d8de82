using Fox;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Visuals
{
    /// <summary>
    /// Pooled unload effect; its owner returns it to the pool once Duration has passed.
    /// </summary>
    public class PassengerUnloadEffect : SimplePoolable
    {
        [UsedImplicitly, SerializeField]
        private float _duration = 2f;

        public float Duration => _duration;
    }
}
