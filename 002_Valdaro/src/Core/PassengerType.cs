/*
 * Serialized passenger type holding its id, weight, width, WillExitAnywhere flag and the colour
 * ids it may take. CanBeOfColor tests a colour profile's Id against that list.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Core
{
    [System.Serializable]
    public class PassengerType : IPassengerType
    {
        public const string Normal   = "Normal";
        public const string Heavy    = "Heavy";
        public const string Large    = "Large";
        public const string Confused = "Confused";

        [SerializeField, UsedImplicitly]
        private string _id;

        [SerializeField, UsedImplicitly]
        private int _weight;

        [SerializeField, UsedImplicitly]
        private float _width;

        [SerializeField, PassengerColorId, UsedImplicitly]
        private List<string> _availableForColors;

        [SerializeField, UsedImplicitly]
        private bool _willExitAnywhere;

        public bool WillExitAnywhere => _willExitAnywhere;
        public float  Width             => _width;
        public string Id                => _id;
        public int    Weight            => _weight;

        /// <summary>
        /// Matching uses the id string only. For example, a profile with Id "Red" passes when "Red"
        /// is listed, whatever its BaseColor.
        /// </summary>
        public bool CanBeOfColor(IColorProfile color) {
            return _availableForColors.Contains(color.Id);
        }
    }
}
