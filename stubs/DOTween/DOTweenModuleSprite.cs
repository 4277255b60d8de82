// Stand-in for DOTween's sprite module (DG.Tweening.DOTweenModuleSprite): fades a SpriteRenderer.
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTweenModuleSprite
    {
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return Shortcuts.Float(target, () => target.color.a, a =>
            {
                Color c = target.color;
                c.a = a;
                target.color = c;
            }, endValue, duration);
        }
    }
}
