/*
 * Describes one purchasable store product: its id, Unity IAP product type, display name,
 * description, and a small and a large icon sprite.
 */
using UnityEngine;
using UnityEngine.Purchasing;

namespace Fox.Configuration
{
    public interface IProductInfo
    {
        Sprite SmallIcon { get; }

        Sprite LargeIcon { get; }

        string Id { get; }

        ProductType Type { get; }

        string Name { get; }

        string Description { get; }
    }
}
