// Stand-in for UnityEngine.UI.Image (Unity UI): sprite and fill amount as state; nothing is drawn.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite _sprite;
        [SerializeField] private float _fillAmount = 1f;

        public Sprite sprite
        {
            get => _sprite;
            set => _sprite = value;
        }

        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Mathf.Clamp01(value);
        }

        // Sizes the rect to the sprite's own size in pixels.
        public void SetNativeSize()
        {
            var rt = rectTransform;
            if (_sprite == null || rt == null)
                return;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(_sprite.rect.width, _sprite.rect.height);
        }
    }
}
