/*
 * Unity property attributes that mark a string as chosen from a list, as a localization key or as
 * read-only, plus a tooltip attribute usable on any member.
 */
using System;
using System.Linq;
using I2.Loc;
using UnityEngine;

namespace Fox.Helpers
{
    public class SelectableStringAttribute : PropertyAttribute
    {
        public virtual string[] Items => new[] { "Option 1", "Option 2" };
        public virtual string[] DisplayedValues => Items;
        public string NullValueText { get; set; }
        /// <summary>
        /// True only for non-empty text, so the default constructor argument gives no null option.
        /// </summary>
        public bool HasNullOption => !string.IsNullOrEmpty(NullValueText);
        
        public SelectableStringAttribute(string nullValueText = default)
        {
            NullValueText = nullValueText;
        }
    }
    
    public class LocalizationKeyAttribute : SelectableStringAttribute
    {
        /// <summary>
        /// Rebuilt from the term list on every read. Sorting by a descending bool puts terms that
        /// contain "/" first, then each group is sorted alphabetically; for example "b", "x/a", "a"
        /// becomes "x/a", "a", "b".
        /// </summary>
        public override string[] Items => LocalizationManager.GetTermsList()
            .OrderByDescending(t => t.Contains("/"))
            .ThenBy(t => t)
            .ToArray();
        
        public LocalizationKeyAttribute() : base("<Use default>")
        {
        }
    }

    public class ReadOnlyAttribute : PropertyAttribute
    {
    }

    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
    public sealed class MemberTooltipAttribute : Attribute
    {
        public string Tooltip { get; private set; }
        public MemberTooltipAttribute(string tooltip)
        {
            Tooltip = tooltip;
        }
    }
}
