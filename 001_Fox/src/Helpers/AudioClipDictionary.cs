/*
 * Plays named audio clips on an AudioSource, looking each name up in this serializable dictionary
 * of ExtendedAudioClip entries keyed by string. Init supplies either a fixed source or a getter
 * that is asked again on every play. Both SafePlayClip overloads go through SetupSource, which
 * copies looping, volume and clip onto the source, sets the pan and starts playback. GetVariations
 * gathers the entries whose keys match a base name and caches that list per name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fox.Extensions;
using Valdaro.Visuals;
using UnityEngine;

namespace Fox.Helpers
{
    [Serializable]
    public class AudioClipDictionary : FieldDictionary<ExtendedAudioClip, string>
    {
        private readonly Dictionary<string, List<ExtendedAudioClip>> _cachedGroups = new Dictionary<string, List<ExtendedAudioClip>>();
        private AudioSource _source;
        private Func<AudioSource> _sourceGetter;

        public float LastSpecifiedVolume { get; private set; }

        public void Init(AudioSource source)
        {
            _source = source;
        }
        
        public void Init(Func<AudioSource> sourceGetter)
        {
            _sourceGetter = sourceGetter;
        }

        public AudioSource SafePlayClip(string clipName, float pan = 0)
        {
            if (clipName == null)
                return null;

            // When a getter is set, it wins: it is called again on each play and replaces any
            // source stored by Init(AudioSource).
            if (_sourceGetter != null)
                _source = _sourceGetter();

            if (!TryGetValue(clipName, out var clipSetup))
                return null;

            // Returns null instead of restarting when the same clip is already playing. A
            // different clip replaces whatever the source was playing.
            if (_source.isPlaying && _source.clip == clipSetup.Clip)
                return null;

            SetupSource(_source, clipSetup, pan);

            return _source;
        }

        private void SetupSource(AudioSource source, ExtendedAudioClip clipSetup, float pan = 0)
        {
            source.loop = clipSetup.Looping;
            source.volume = LastSpecifiedVolume = clipSetup.Volume;
            source.clip = clipSetup.Clip;
            source.panStereo = pan;
            source.Play();
        }

        public AudioSource SafePlayClip(ExtendedAudioClip clipSetup, float pan = 0)
        {
            if (clipSetup == null)
                return null;

            if (_sourceGetter != null)
                _source = _sourceGetter();

            if (_source.isPlaying && _source.clip == clipSetup.Clip)
                return null;

            SetupSource(_source, clipSetup, pan);
            return _source;
        }
        
        /// <summary>
        /// The first call for a base name builds the list, and later calls return that same cached
        /// list. Entries added afterwards are not picked up, and changes made to the returned list
        /// alter the cache.
        /// </summary>
        public List<ExtendedAudioClip> GetVariations(string baseName)
        {
            if (_cachedGroups.ContainsKey(baseName))
                return _cachedGroups[baseName];
             
            var matchingClipKeys = Keys
                .Where(k => 
                    k.ReplaceNumbers()
                        .StartsWith(baseName))
                .ToList();
            
            var values = new List<ExtendedAudioClip>(
                Values.Where(v => matchingClipKeys
                    .Contains(v.Key)));
            
            _cachedGroups[baseName] = values;

            return values;
        }
    }
}
