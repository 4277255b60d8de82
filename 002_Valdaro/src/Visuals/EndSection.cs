/*
 * Sets up the end section's celebration passengers on start. Until the end-of-level gift is
 * collected, it sets the section's sound-effect volume from how high the first passenger sits on
 * screen. When that event fires, the volume is tweened to mute over 1.5 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using UnityEngine;
using UnityEngine.Audio;

namespace Valdaro.Visuals
{
    public class EndSection : Fox.NorreVio
    {
        [UsedImplicitly]
        [SerializeField]
        private AudioMixer _mixer;
        [UsedImplicitly]
        [SerializeField]
        private AudioMixerGroup _endSectionGroup;
        [UsedImplicitly]
        [SerializeField]
        private List<CelebrationPassenger> _celebrationPassengers;

        private const string EndSectionSfxVolume = "EndSectionSfxVolume";
        private const int MutedValue = -80;
        private bool _hasFinished;

        [UsedImplicitly]
        private void Start()
        {
            foreach (var passenger in _celebrationPassengers)
            {
                passenger.Setup(_endSectionGroup);
            }

            this.GetGameManager().EndOfLevelGiftCollected += () => { _hasFinished = true; };

            StartCoroutine(AdjustVolumeAsync, this.GetGameManager().StageSession);
        }

        private IEnumerator AdjustVolumeAsync(IStageSession session)
        {
            var visual = _celebrationPassengers.First().transform;
            var cam = session.GameCamera.Camera;
            while (!_hasFinished)
            {
                // Only the upper half of the viewport counts. A y of 0.5 or lower gives 0, which
                // is full volume. A y of 0.75 gives 0.25, which a linear remap of 0.75 turns into
                // -20.
                var viewport = Mathf.Clamp01(cam.WorldToViewportPoint(visual.position).y - 0.5f);
                var value = Fox.FoxUtilities.RemapValue(1-viewport, 0,1,MutedValue,0);
                _mixer.SetFloat(EndSectionSfxVolume, value);
                // The volume is checked once a second, so it changes in steps.
                yield return new WaitForSeconds(1);
            }
            _mixer.DOSetFloat(EndSectionSfxVolume, MutedValue, 1.5f);
        }

        [UsedImplicitly]
        private void Reset()
        {
            _celebrationPassengers = GetComponentsInChildren<CelebrationPassenger>().ToList();
        }
    }
}
