/*
 * A pooled slot in an attribute bar whose fill image marks a filled point. Show reveals the slot
 * and, when highlighted, fades the fill in after a delay, tinting it green first for upgrades.
 * Reset and pooling hide it again.
 */
using DG.Tweening;
using Fox;
using Fox.Extensions;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class UIAttributeSlot : PoolableNorreVio
    {
        [UsedImplicitly, SerializeField] private Image _fillImage;
        [UsedImplicitly, SerializeField] private bool _filled;

        [UsedImplicitly, SerializeField] private CanvasGroup _group;

        public Image FillImage => _fillImage;

        public bool Filled { get { return _filled; } set { _filled = value; } }

        public override void PoolNow(Transform poolRoot)
        {
            base.PoolNow(poolRoot);
            _group.alpha = 0;
            // Fill is cleared on pooling, and ResumePooledObject restores only the group alpha, so
            // the fill stays hidden until Show highlights it.
            FillImage.SetAlpha(0f);
        }

        public override void ResumePooledObject()
        {
            base.ResumePooledObject();
            _group.alpha = 1;
        }

        public void Show(bool shouldBeHighlighted, bool isUpgrade, float speedDelay, bool isSpeed = false)
        {
            _group.alpha = 1;
            gameObject.SetActive(true);
            if (isSpeed)
                transform.SetAsFirstSibling();
            if (shouldBeHighlighted)
            {
                if (isUpgrade)
                    FillImage.DOColor(Color.green, 0f).SetDelay(speedDelay);
                FillImage.DOFade(1f, 0.2f).SetDelay(speedDelay);
            }
            else
            {
                FillImage.SetAlpha(0f);
            }

            // Filled mirrors the requested state at once, even though the fade itself is still
            // delayed.
            Filled = shouldBeHighlighted;
        }

        public void Reset()
        {
            FillImage.color = Color.white;
            FillImage.SetAlpha(0f);
            Filled = false;
            // Killing the tweens stops a delayed fade or tint from refilling the slot after it has
            // been reset.
            FillImage.DOKill();
            _group.alpha = 0;
            gameObject.SetActive(false);
        }
    }
}
