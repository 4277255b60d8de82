/*
 * Feeds the generic content library its gift list, taken directly from the serialized _gifts
 * field.
 */
using System.Collections.Generic;
using Fox.Helpers;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Core
{
    public class GiftLibrary: GenericContentLibrary<Gift, GiftConstants>
    {
        [SerializeField] [UsedImplicitly] private List<Gift> _gifts;

        protected override List<Gift> Contents => _gifts;
    }

}
