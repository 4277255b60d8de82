/*
 * Feeds the descendant transforms of this object, excluding its own, into the ItemScroller base as
 * SimpleScrollItem entries and logs the name of each new item.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.UI
{
    public class TransformScroller : ItemScroller<SimpleScrollItem>
    {
        [UsedImplicitly]
        private void Start()
        {
            // GetComponentsInChildren is recursive, skips inactive objects and includes this
            // object's own transform, hence the filter.
            var items = GetComponentsInChildren<Transform>().Where(t => t != transform)
                .Select(t => new SimpleScrollItem(t));
            Setup(items, null, i => { Debug.Log("New item: " + i.Transform.name); });
        }
    }

    public class SimpleScrollItem : IScrollableItem
    {
        public Transform Transform { get; private set; }
        public Vector3 DefaultScale { get; private set; }

        public SimpleScrollItem(Transform t)
        {
            // Records the scale the transform had when the item was built.
            DefaultScale = t.localScale;
            Transform = t;
        }
    }
}
