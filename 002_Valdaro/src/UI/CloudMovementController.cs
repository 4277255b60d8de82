/*
 * Slides a UI element sideways from its starting anchored position. All instances share one static
 * offset, moved by a single looping linear tween that the first Awake starts, going from -100 to
 * 100 over 40 seconds. Each instance adds that offset times its own speed modifier every frame.
 */
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.UI
{
    public class CloudMovementController : MonoBehaviour
    {
        [UsedImplicitly]
        [SerializeField]
        float _speedModifier = 1.0f;
        [UsedImplicitly]
        [SerializeField]
        float _distanceModifier = 1.0f;

        /// <summary>
        /// Static, so every cloud reads the same value, and it keeps its value across instances.
        /// </summary>
        private static float _x = -100.0f;

        private const float _time = 40.0f;
        private const float _distance = 100.0f;

        private static bool _started = false;

        private RectTransform _rectTransform;
        private Vector2 _startingAnchor;

        void Awake()
        {
            if (!_started)
            {
                _started = true;
                // The _started flag means only the first Awake creates the tween; later instances
                // just follow _x.
                var seq = DOTween.To(() => _x, x => _x = x, _distance, _time).SetEase(Ease.Linear).SetLoops(-1,LoopType.Restart);
            }

            _rectTransform = GetComponent<RectTransform>();
            _startingAnchor = _rectTransform.anchoredPosition;
        }

        void Update()
        {
            // Example: with _x at 50 and _speedModifier 0.5, the cloud sits 25 units right of its
            // start.
            _rectTransform.anchoredPosition = _startingAnchor + new Vector2(_x * _speedModifier, 0);
        }
    }
}
