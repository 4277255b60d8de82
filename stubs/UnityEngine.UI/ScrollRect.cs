// Stand-in for UnityEngine.UI.ScrollRect (Unity UI): the normalized scroll position as state; a drag
// moves it by the pointer's travel over the part of the content that does not fit the viewport.
// No layout: the content is not moved on screen.
using Newtonsoft.Json;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        // Data sets these under Unity's names.
        [SerializeField, JsonProperty("content")] private RectTransform _content;
        [SerializeField, JsonProperty("viewport")] private RectTransform _viewport;
        [SerializeField, JsonProperty("horizontal")] private bool _horizontal = true;
        [SerializeField, JsonProperty("vertical")] private bool _vertical = true;

        // (0, 1) is the top left: a list starts scrolled to its top.
        private Vector2 _normalizedPosition = new Vector2(0f, 1f);
        private bool _dragging;
        private Vector2 _dragStartPointer;
        private Vector2 _dragStartPosition;

        public Vector2 normalizedPosition
        {
            get => _normalizedPosition;
            set => _normalizedPosition = value;
        }

        public float verticalNormalizedPosition
        {
            get => _normalizedPosition.y;
            set => _normalizedPosition = new Vector2(_normalizedPosition.x, value);
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (!IsActive())
                return;
            _dragging = true;
            _dragStartPointer = eventData.position;
            _dragStartPosition = _normalizedPosition;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!_dragging || !IsActive())
                return;
            var canvas = GetComponentInParent<Canvas>();
            var scale = canvas != null && canvas.scaleFactor > 0f ? canvas.scaleFactor : 1f;
            // Pointer travel in canvas units; moving the pointer up pulls the content up, towards its end.
            var travel = (eventData.position - _dragStartPointer) / scale;
            var range = ScrollRange();
            var position = _normalizedPosition;
            if (_horizontal && range.x > 0f)
                position.x = Mathf.Clamp01(_dragStartPosition.x - travel.x / range.x);
            if (_vertical && range.y > 0f)
                position.y = Mathf.Clamp01(_dragStartPosition.y - travel.y / range.y);
            _normalizedPosition = position;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            _dragging = false;
        }

        protected void SetDirtyCaching()
        {
            // No layout is kept here; only the position is re-clamped to the content's range.
            _normalizedPosition = new Vector2(Mathf.Clamp01(_normalizedPosition.x), Mathf.Clamp01(_normalizedPosition.y));
        }

        // How far the content reaches past the viewport, in canvas units.
        private Vector2 ScrollRange()
        {
            var viewport = _viewport != null ? _viewport : transform as RectTransform;
            if (_content == null || viewport == null)
                return Vector2.zero;
            var content = _content.rect.size;
            var view = viewport.rect.size;
            return new Vector2(Mathf.Max(0f, content.x - view.x), Mathf.Max(0f, content.y - view.y));
        }
    }
}
