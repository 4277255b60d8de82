/*
 * Hands out idle AudioSources from a pool that grows by adding a new component to the root
 * GameObject when every source is busy. New sources get the pool's current mixer group, and
 * SetMixerGroup changes the group for all sources at once. SetVolumeMultiplier scales each source
 * from a remembered base volume.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

namespace Fox.Helpers
{
    public class AudioSourcePool
    {
        private AudioSource[] _sourcePool;
        private readonly GameObject _sourceRoot;
        private AudioMixerGroup _mixerGroup;
        /// <summary>
        /// Holds the base volume of each source, captured the first time SetVolumeMultiplier sees
        /// it, so repeated multipliers don't compound. For example, a base of 0.8 with 0.5 gives
        /// 0.4, and a later multiplier of 1 restores 0.8.
        /// </summary>
        private readonly Dictionary<AudioSource, float> _volumes;

        public AudioSourcePool(GameObject sourceRoot, params AudioSource[] sources)
        {
            _volumes = new Dictionary<AudioSource, float>();
            _sourceRoot = sourceRoot;
            _sourcePool = sources;

            if (sources.Length < 1)
                throw new System.InvalidOperationException(
                    "Can not create a source pool without any initial sources.");

            _mixerGroup = _sourcePool[0].outputAudioMixerGroup;
        }

        public void SetVolumeMultiplier(float multiplier)
        {
            foreach (var source in _sourcePool)
            {
                if (!_volumes.ContainsKey(source))
                    _volumes.Add(source, source.volume);
                source.volume = _volumes[source] * multiplier;
            }
        }

        public AudioSource GetSource()
        {
            // A source counts as free until it actually plays, so two calls made before anything
            // starts return the same source.
            var source = _sourcePool.FirstOrDefault(a => !a.isPlaying);

            if (source != null)
                return source;

            // A source created here is not scaled until SetVolumeMultiplier runs again, which then
            // takes its current volume as its base.
            var newSource = _sourceRoot.AddComponent<AudioSource>();
            newSource.outputAudioMixerGroup = _mixerGroup;
            newSource.playOnAwake = false;

            _sourcePool = _sourcePool.Union(new[] { newSource }).ToArray();

            if (_volumes.ContainsKey(newSource))
                _volumes.Remove(newSource);

            return newSource;
        }

        public void SetMixerGroup(AudioMixerGroup group)
        {
            _mixerGroup = group;

            foreach (var source in _sourcePool)
                source.outputAudioMixerGroup = group;
        }

        public void StopAll()
        {
            foreach (var source in _sourcePool)
                source.Stop();
        }
    }
}
