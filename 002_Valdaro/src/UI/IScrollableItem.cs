/*
 * Exposes a scrollable item's transform and its default scale.
 */
using DG.Tweening;
using DG.Tweening.Core;
using Fox.UI;
using UnityEngine;

namespace Valdaro.UI
{
    public interface IScrollableItem
    {
        Transform Transform { get; }
        Vector3 DefaultScale { get; }
    }
}
