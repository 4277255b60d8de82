/*
 * Exposes the GameObject behind a list item.
 */
using UnityEngine;

namespace Fox.UI
{
    public interface IListItem
    {
        GameObject GameObject { get; }
    }
}
