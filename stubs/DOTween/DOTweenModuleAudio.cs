// Stand-in for DOTween's audio module (DG.Tweening.DOTweenModuleAudio): AudioSource volume fades and
// AudioMixer exposed-parameter tweens.
using UnityEngine;
using UnityEngine.Audio;

namespace DG.Tweening
{
    public static class DOTweenModuleAudio
    {
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            endValue = endValue < 0f ? 0f : endValue > 1f ? 1f : endValue;
            return Shortcuts.Float(target, () => target.volume, v => target.volume = v, endValue, duration);
        }

        /// <summary>Tweens the mixer's exposed parameter floatName to endValue.</summary>
        public static Tweener DOSetFloat(this AudioMixer target, string floatName, float endValue, float duration)
        {
            return Shortcuts.Float(target, () =>
            {
                target.GetFloat(floatName, out float current);
                return current;
            }, v => target.SetFloat(floatName, v), endValue, duration);
        }
    }
}
