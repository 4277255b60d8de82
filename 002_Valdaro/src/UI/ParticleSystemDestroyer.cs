using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.UI
{
    /// <summary>
    /// Added to a one-shot effect instance: destroys its GameObject once none of its particle
    /// systems is playing any more.
    /// </summary>
    public class ParticleSystemDestroyer : MonoBehaviour
    {
        private ParticleSystem[] _particleSystems;

        [UsedImplicitly]
        private void Start()
        {
            _particleSystems = GetComponentsInChildren<ParticleSystem>();
        }

        [UsedImplicitly]
        private void Update()
        {
            if (_particleSystems.Any(p => p != null && p.isPlaying))
            {
                return;
            }

            Destroy(gameObject);
        }
    }
}
