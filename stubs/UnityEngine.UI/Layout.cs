// Stand-in for the layout components of UnityEngine.UI (Unity UI): LayoutElement, LayoutGroup,
// HorizontalOrVerticalLayoutGroup, HorizontalLayoutGroup and ContentSizeFitter hold their settings;
// no layout is computed.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        // -1 means "not set", as in Unity.
        [SerializeField] private float _minWidth = -1f;
        [SerializeField] private float _minHeight = -1f;
        [SerializeField] private float _preferredWidth = -1f;
        [SerializeField] private float _preferredHeight = -1f;

        public virtual float minWidth
        {
            get => _minWidth;
            set => _minWidth = value;
        }

        public virtual float minHeight
        {
            get => _minHeight;
            set => _minHeight = value;
        }

        public virtual float preferredWidth
        {
            get => _preferredWidth;
            set => _preferredWidth = value;
        }

        public virtual float preferredHeight
        {
            get => _preferredHeight;
            set => _preferredHeight = value;
        }
    }

    /// <summary>
    /// This has no padding, unlike Unity's LayoutGroup.
    /// </summary>
    public class LayoutGroup : UIBehaviour
    {
        [SerializeField] private TextAnchor _childAlignment = TextAnchor.UpperLeft;

        public TextAnchor childAlignment
        {
            get => _childAlignment;
            set => _childAlignment = value;
        }
    }

    public class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] private float _spacing;

        public float spacing
        {
            get => _spacing;
            set => _spacing = value;
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    /// <summary>
    /// This has no horizontalFit or verticalFit, unlike Unity's, which sizes the rect to its
    /// content's preferred size.
    /// </summary>
    public class ContentSizeFitter : UIBehaviour
    {
    }
}
