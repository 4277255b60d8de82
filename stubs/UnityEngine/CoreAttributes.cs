// Stand-in for the UnityEngine inspector and serialization attributes: markers only; the engine stand-in
// reads SerializeField to know which fields are serialized.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Each attribute here is a bare marker whose constructor drops its argument, whereas Unity's
    /// attributes keep the header, tooltip, menu item, required type or old name.
    /// </summary>
    public sealed class SerializeField : Attribute
    {
    }

    public class PropertyAttribute : Attribute
    {
    }

    public sealed class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public sealed class TooltipAttribute : PropertyAttribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public sealed class SpaceAttribute : PropertyAttribute
    {
    }

    public sealed class TextAreaAttribute : PropertyAttribute
    {
    }

    public sealed class HideInInspector : Attribute
    {
    }

    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type type)
        {
        }
    }

    public sealed class ExecuteInEditMode : Attribute
    {
    }

    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName)
        {
        }
    }
}

namespace UnityEngine.Serialization
{
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}
