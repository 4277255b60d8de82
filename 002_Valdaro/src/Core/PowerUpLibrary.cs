/*
 * Content library of PowerUp entries with PowerUpConstants; Contents feeds the serialized
 * _powerUps list to the base.
 */
using System.Collections.Generic;
using Fox.Helpers;

using Valdaro.Core;
using UnityEngine;

namespace Valdaro.Core
{
    public class PowerUpLibrary : GenericContentLibrary<PowerUp, PowerUpConstants> {
        [SerializeField]
        private List<PowerUp> _powerUps;
        protected override List<PowerUp> Contents => _powerUps;
    }
}
