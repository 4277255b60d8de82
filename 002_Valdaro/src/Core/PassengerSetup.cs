/*
 * Pairs a passenger colour id with a type id and resolves each through ContentManager.Passengers
 * on first use, to a PassengerProfile or a PassengerType. JsonIgnore keeps the resolved objects
 * out of JSON, so only the ids are written.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Valdaro.Core
{
    [System.Serializable]
    public class PassengerSetup
    {
        [SerializeField, PassengerColorId]
        private string _colorId;

        [SerializeField, PassengerTypeId]
        private string _typeId;

        [JsonIgnore] private PassengerProfile _profile;
        [JsonIgnore] private PassengerType    _type;

        /// <summary>
        /// The lookup result is cached, so setting ColorId or TypeId afterwards does not refresh
        /// it; a null result is looked up again on the next read.
        /// </summary>
        [JsonIgnore]
        public PassengerProfile Profile => _profile = _profile ?? ContentManager.Passengers.GetColorById(ColorId);
        [JsonIgnore]
        public PassengerType Type       => _type    = _type    ?? ContentManager.Passengers.GetTypeById(TypeId);

        public string ColorId {
            get => _colorId;
            set => _colorId = value;
        }

        public string TypeId {
            get => _typeId;
            set => _typeId = value;
        }
        
        public override bool Equals(object obj) {
            if (obj == null) return false;
            return obj is PassengerSetup && ((PassengerSetup)obj).ColorId.Equals(ColorId) &&
                   ((PassengerSetup)obj).TypeId.Equals(TypeId);
        }

        public override string ToString() => ColorId + "/" + TypeId;
    }
}
