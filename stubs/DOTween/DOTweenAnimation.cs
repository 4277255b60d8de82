// Stand-in for DG.Tweening.DOTweenAnimation (DOTween Pro): a component that builds one tween on its
// own GameObject from its serialized settings in Awake (playing at once when autoPlay) and lets the
// code play, pause, restart and rewind it.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
        public enum AnimationType
        {
            None,
            Move,
            LocalMove,
            AnchorPos,
            Scale,
            Rotate,
            LocalRotate,
            Fade,
            Color,
            PunchScale
        }

        public AnimationType animationType = AnimationType.None;
        public float duration = 1f;
        public float delay;
        public Ease easeType = Ease.OutQuad;
        public int loops = 1;
        public LoopType loopType = LoopType.Restart;
        public bool isRelative;
        public bool isFrom;
        public bool autoPlay = true;
        public bool autoKill = true;
        public float endValueFloat;
        public Vector3 endValueV3;
        public Color endValueColor;

        private Tween _tween;

        private void Awake()
        {
            _tween = CreateTween();
            if (_tween == null)
            {
                return;
            }
            _tween.SetTarget(gameObject).SetDelay(delay).SetEase(easeType).SetLoops(loops, loopType);
            _tween.autoKill = autoKill;
            if (isFrom && _tween is Tweener tweener)
            {
                tweener.From(isRelative);
            }
            else if (isRelative)
            {
                _tween.SetRelative();
            }
            if (!autoPlay)
            {
                _tween.DoPause();
            }
        }

        private Tween CreateTween()
        {
            switch (animationType)
            {
                case AnimationType.Move:
                    return Shortcuts.Vector3(transform, () => transform.position, v => transform.position = v, endValueV3, duration);
                case AnimationType.LocalMove:
                    return transform.DOLocalMove(endValueV3, duration);
                case AnimationType.AnchorPos:
                    var rect = transform as RectTransform;
                    return rect == null ? null : Shortcuts.Vector2(rect, () => rect.anchoredPosition, v => rect.anchoredPosition = v, new Vector2(endValueV3.x, endValueV3.y), duration);
                case AnimationType.Scale:
                    return transform.DOScale(endValueV3, duration);
                case AnimationType.Rotate:
                    return transform.DORotate(endValueV3, duration);
                case AnimationType.LocalRotate:
                    return transform.DOLocalRotate(endValueV3, duration);
                case AnimationType.Fade:
                    var group = GetComponent<CanvasGroup>();
                    if (group != null)
                    {
                        return group.DOFade(endValueFloat, duration);
                    }
                    var graphic = GetComponent<Graphic>();
                    if (graphic != null)
                    {
                        return graphic.DOFade(endValueFloat, duration);
                    }
                    var sprite = GetComponent<SpriteRenderer>();
                    return sprite == null ? null : sprite.DOFade(endValueFloat, duration);
                case AnimationType.Color:
                    var colorGraphic = GetComponent<Graphic>();
                    return colorGraphic == null ? null : colorGraphic.DOColor(endValueColor, duration);
                case AnimationType.PunchScale:
                    return transform.DOPunchScale(endValueV3, duration);
                default:
                    return null;
            }
        }

        private void OnDestroy()
        {
            _tween?.Kill();
        }

        /// <summary>
        /// Acts only on the tween this component built. DOTween Pro's DOTweenAnimation instead
        /// plays every tween whose target is this GameObject. The same holds for DOPause, DORestart
        /// and DORewind below.
        /// </summary>
        public void DOPlay()
        {
            _tween?.DoPlay();
        }

        public void DOPause()
        {
            _tween?.DoPause();
        }

        public void DORestart()
        {
            _tween?.DoRestart();
        }

        public void DORewind()
        {
            _tween?.DoRewind();
        }
    }
}
