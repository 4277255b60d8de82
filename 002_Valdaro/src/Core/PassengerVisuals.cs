/*
 * ScriptableObject asset that links an id and a passenger type id to a prefab.
 */
using JetBrains.Annotations;
using Valdaro.Visuals;
using Newtonsoft.Json;
using UnityEngine;

namespace Valdaro.Core
{
    [System.Serializable]
    public class PassengerVisuals : ScriptableObject {

        [SerializeField, UsedImplicitly]
        private string _id;

        [SerializeField, PassengerTypeId]
        private string _typeId;
        
        [SerializeField]
        private GameObject _prefab;

        public  string  Id     => _id;
        
        public string TypeId => _typeId;

        [JsonIgnore]
        public GameObject Prefab => _prefab;
        
        /// <summary>
        /// Equality uses Id and TypeId only and ignores the prefab, which JsonIgnore also keeps out
        /// of JSON.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null) return false;
            return obj is PassengerVisuals && ((PassengerVisuals)obj).Id.Equals(Id) && ((PassengerVisuals)obj).TypeId.Equals(TypeId);
        }
    }
}
