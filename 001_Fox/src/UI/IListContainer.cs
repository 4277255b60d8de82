/*
 * Declares when list items are cleared, and a list container. The container creates items and
 * dividers, clears them in the editor, and saves its first item so it can report changes against
 * it.
 */
using UnityEngine;

namespace Fox.UI
{
    public enum ItemClearing
    {
        None = 0,
        OnCancelledOnly = 1,
        OnSubmittedOnly = 2,
        /// <summary>
        /// OnBoth is implicitly 3, which is the bitwise OR of 1 and 2, but the enum has no Flags
        /// attribute.
        /// </summary>
        OnBoth
    }

    public interface IListContainer
    {
        bool HasDivider { get; }

        bool HasAnyItem { get; }

        string ItemType { get; }

        void InstantiateItem();

        void InstantiateDivider();

        void ClearItemsInEditor(Transform itemRoot = null);

        void SaveFirstItem();

        bool HasChangesOnFirstItem { get; }

        Transform GetFirstItem();
    }
}
