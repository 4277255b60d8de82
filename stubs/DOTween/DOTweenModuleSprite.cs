// Stand-in for DOTween's sprite module (DG.Tweening.DOTweenModuleSprite): fades a SpriteRenderer.
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTweenModuleSprite
    {
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return Shortcuts.Alpha(target, () => target.color, c => target.color = c, endValue, duration);
        }
    }
}
