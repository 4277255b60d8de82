/*
 * Inspector-set passenger content for the game: colour profiles, types, visual variations, prefabs
 * and one set of shared constants, with look-ups of types and colours by id. The getters hand out
 * the library's own lists, so changes made through them change the library. PassengerConstants
 * keeps the tuning speeds, the panic time and two materials.
 */
using System.Linq;
using Fox.Helpers;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Valdaro.Core
{
    public class PassengerLibrary : ContentLibrary
    {
        /// <summary>
        /// FormerlySerializedAs lets assets saved while the field was named _passengers load into
        /// this list.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        [FormerlySerializedAs("_passengers")]
        private System.Collections.Generic.List<PassengerProfile> _passengerColors;

        [UsedImplicitly]
        [SerializeField]
        private System.Collections.Generic.List<PassengerType> _passengerTypes;

        [UsedImplicitly]
        [SerializeField]
        private System.Collections.Generic.List<PassengerVisuals> _passengerVisualVariations;

        [UsedImplicitly]
        [SerializeField]
        private PassengerConstants _constants;

        [UsedImplicitly]
        [SerializeField]
        private System.Collections.Generic.List<GameObject> _passengerPrefabs;

        public PassengerConstants Constants
        {
            get { return _constants; }
        }

        public System.Collections.Generic.List<PassengerType> PassengerTypes
        {
            get { return _passengerTypes; }
        }

        public System.Collections.Generic.List<PassengerVisuals> PassengerVisualVariations
        {
            get { return _passengerVisualVariations; }
        }

        public System.Collections.Generic.List<PassengerProfile> PassengerColors
        {
            get { return _passengerColors; }
        }

        public System.Collections.Generic.List<GameObject> PassengerPrefabs
        {
            get { return _passengerPrefabs; }
        }

        /// <summary>
        /// Scans the list in order and returns the first type whose Id equals id, so with a
        /// duplicate id the earlier entry wins; null when none matches.
        /// </summary>
        public PassengerType GetTypeById(string id)
        {
            return _passengerTypes.FirstOrDefault(t => t.Id == id);
        }

        /// <summary>
        /// Same first-match rule over the colour profiles: null when no profile has the id.
        /// </summary>
        public PassengerProfile GetColorById(string id)
        {
            return _passengerColors.FirstOrDefault(t => t.Id == id);
        }
    }

    [System.Serializable]
    public class PassengerConstants
    {
        /// <summary>
        /// These initial values apply only to new instances; values saved in the asset replace them
        /// on load.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private float _panicTime = 1.5f;

        [UsedImplicitly]
        [SerializeField]
        private float _exitSpeedMultiplier = 1.5f;

        [UsedImplicitly]
        [SerializeField]
        private float _walkSpeedReferenceValue = 0.7f;

        [UsedImplicitly]
        [SerializeField]
        private float _runSpeedReferenceValue = 0.9f;

        public float RunSpeedReferenceValue
        {
            get { return _runSpeedReferenceValue; }
        }

        public float WalkSpeedReferenceValue
        {
            get { return _walkSpeedReferenceValue; }
        }

        public float ExitSpeedMultiplier
        {
            get { return _exitSpeedMultiplier; }
        }

        public float PanicTime
        {
            get { return _panicTime; }
        }

        /// <summary>
        /// The materials are declared after the four tuning values, so the inspector lists them
        /// after the speeds and panic time.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private Material _frozenMaterial;

        [UsedImplicitly]
        [SerializeField]
        private Material _carMaterial;

        public Material FrozenMaterial
        {
            get { return _frozenMaterial; }
        }

        public Material CarMaterial
        {
            get { return _carMaterial; }
        }
    }
}
