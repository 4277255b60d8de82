/*
 * Scrolls a background RectTransform in an endless linear loop by tweening its anchors with
 * DOTween, starting as soon as the component starts.
 */
using DG.Tweening;
using UnityEngine;

namespace Valdaro.UI
{

    public class BGScroller : MonoBehaviour
    {
        [SerializeField]
        RectTransform _bgRect;

        [SerializeField]
        float _scrollCycleDuration = 3.0f;

        void Start()
        {
            MoveBG();
        }

        void MoveBG()
        {
            // Both anchor tweens share duration, ease and restart loop so the rect keeps its size;
            // if anchors start at (0,0) and (1,1), each cycle shifts it up one full height, then
            // snaps back.
            _bgRect.DOAnchorMin(new Vector2(0, 1), _scrollCycleDuration).SetEase(Ease.Linear).SetLoops(-1);
            _bgRect.DOAnchorMax(new Vector2(1, 2), _scrollCycleDuration).SetEase(Ease.Linear).SetLoops(-1);
        }
    }
}
