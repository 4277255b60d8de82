// Stand-in for DOTween's UI module (DG.Tweening.DOTweenModuleUI): tweens on CanvasGroup, Graphic,
// Image, RectTransform, LayoutElement, ScrollRect and Slider.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return Shortcuts.Float(target, () => target.alpha, a => target.alpha = a, endValue, duration);
        }

        /// <summary>Tweens the alpha of the graphic's color, leaving its other channels as they are.</summary>
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return Shortcuts.Alpha(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return Shortcuts.Color(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            endValue = endValue < 0f ? 0f : endValue > 1f ? 1f : endValue;
            return Shortcuts.Float(target, () => target.fillAmount, v => target.fillAmount = v, endValue, duration);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Shortcuts.Float(target, () => target.anchoredPosition.x, x =>
            {
                Vector2 p = target.anchoredPosition;
                p.x = x;
                target.anchoredPosition = p;
            }, endValue, duration, snapping);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Shortcuts.Float(target, () => target.anchoredPosition.y, y =>
            {
                Vector2 p = target.anchoredPosition;
                p.y = y;
                target.anchoredPosition = p;
            }, endValue, duration, snapping);
        }

        public static Tweener DOAnchorMin(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Shortcuts.Vector2(target, () => target.anchorMin, v => target.anchorMin = v, endValue, duration, snapping);
        }

        public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Shortcuts.Vector2(target, () => target.anchorMax, v => target.anchorMax = v, endValue, duration, snapping);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Shortcuts.Vector2(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, snapping);
        }

        public static Tweener DOPivotY(this RectTransform target, float endValue, float duration)
        {
            return Shortcuts.Float(target, () => target.pivot.y, y =>
            {
                Vector2 p = target.pivot;
                p.y = y;
                target.pivot = p;
            }, endValue, duration);
        }

        public static Tweener DOPreferredSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Shortcuts.Vector2(target, () => new Vector2(target.preferredWidth, target.preferredHeight), v =>
            {
                target.preferredWidth = v.x;
                target.preferredHeight = v.y;
            }, endValue, duration, snapping);
        }

        public static Tweener DOMinSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Shortcuts.Vector2(target, () => new Vector2(target.minWidth, target.minHeight), v =>
            {
                target.minWidth = v.x;
                target.minHeight = v.y;
            }, endValue, duration, snapping);
        }

        public static Tweener DONormalizedPos(this ScrollRect target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Shortcuts.Vector2(target, () => target.normalizedPosition, v => target.normalizedPosition = v, endValue, duration, snapping);
        }

        public static Tweener DOValue(this Slider target, float endValue, float duration, bool snapping = false)
        {
            return Shortcuts.Float(target, () => target.value, v => target.value = v, endValue, duration, snapping);
        }
    }
}
