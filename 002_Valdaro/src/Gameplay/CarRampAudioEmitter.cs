/*
 * Plays the car ramp driving clip panned fully left, then tweens its stereo pan to fully right
 * over one second.
 */
using DG.Tweening;
using UnityEngine;

namespace Valdaro.Gameplay
{
    public class CarRampAudioEmitter : ParticleSystemAudioEmitter
    {
        protected override void PlaySFX()
        {
            AudioSource source = SoundManager.PlayClipWithPan(Core.AudioClips.Game.CarparkCarRampDrive, -1f);
            DOTween.To(() => source.panStereo, value => source.panStereo = value, 1f, 1f);
        }
    }
}
