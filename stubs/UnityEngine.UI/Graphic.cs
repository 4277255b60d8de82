// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic (Unity UI): colour, raycast target and the
// dirty-layout callbacks as state; nothing is drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        [SerializeField] private Color _color = Color.white;
        [SerializeField] private bool _raycastTarget = true;

        [NonSerialized] private UnityAction _onDirtyLayout;

        public virtual Color color
        {
            get => _color;
            set => _color = value;
        }

        public virtual bool raycastTarget
        {
            get => _raycastTarget;
            set => _raycastTarget = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        public void RegisterDirtyLayoutCallback(UnityAction action)
        {
            _onDirtyLayout += action;
        }

        // Raised when what the graphic shows changes its layout (e.g. a text's string).
        protected void SetLayoutDirty()
        {
            _onDirtyLayout?.Invoke();
        }
    }

    public class MaskableGraphic : Graphic
    {
    }
}
