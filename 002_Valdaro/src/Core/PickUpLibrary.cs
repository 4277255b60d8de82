/*
 * Content library of Pickup entries and PickupConstants; Contents hands the serialized _pickups
 * list to the GenericContentLibrary base.
 */
using System.Collections.Generic;
using Fox.Helpers;

using JetBrains.Annotations;
using Valdaro.Core;
using UnityEngine;

namespace Valdaro.Core
{
    public class PickUpLibrary : GenericContentLibrary<Pickup, PickupConstants> {
        [SerializeField, UsedImplicitly]
        private List<Pickup> _pickups;

        protected override List<Pickup> Contents => _pickups;
    }
}
