// Stand-in for UnityEngine.UI.Selectable, ColorBlock and SpriteState (Unity UI): the interactable flag
// (together with the CanvasGroups above it) decides whether a tap gets through; pressing selects the
// object in the EventSystem.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color pressedColor { get; set; }
    }

    [Serializable]
    public struct SpriteState
    {
        public Sprite pressedSprite { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool _interactable = true;
        [SerializeField] private Image _image;
        [SerializeField] private ColorBlock _colors = new ColorBlock
        {
            normalColor = Color.white,
            pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f)
        };
        [SerializeField] private SpriteState _spriteState;

        public bool interactable
        {
            get => _interactable;
            set => _interactable = value;
        }

        // The Image that shows the selectable: the one set, else the one on the same object.
        public Image image
        {
            get => _image != null ? _image : GetComponent<Image>();
            set => _image = value;
        }

        public ColorBlock colors
        {
            get => _colors;
            set => _colors = value;
        }

        public SpriteState spriteState
        {
            get => _spriteState;
            set => _spriteState = value;
        }

        // Interactable when its own flag is set and no enabled CanvasGroup above it (or on it) is off.
        public virtual bool IsInteractable()
        {
            if (!_interactable)
                return false;
            for (var t = transform; t != null; t = t.parent)
            {
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                        return false;
                }
            }
            return true;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable() && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }
}
