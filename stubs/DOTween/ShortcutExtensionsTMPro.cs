// Stand-in for DOTween's TextMesh Pro shortcuts (DG.Tweening): fades and colors a TMP_Text.
using TMPro;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensionsTMPro
    {
        /// <summary>Tweens the alpha of the text's color, leaving its other channels as they are.</summary>
        public static Tweener DOFade(this TMP_Text target, float endValue, float duration)
        {
            return Shortcuts.Alpha(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOColor(this TMP_Text target, Color endValue, float duration)
        {
            return Shortcuts.Color(target, () => target.color, c => target.color = c, endValue, duration);
        }
    }
}
