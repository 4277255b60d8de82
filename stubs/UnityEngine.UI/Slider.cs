// Stand-in for UnityEngine.UI.Slider (Unity UI): a value clamped to its range; nothing is drawn.
using Newtonsoft.Json;
using UnityEngine;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        // Data sets the range under Unity's names (give them before "value").
        [SerializeField, JsonProperty("minValue")] private float _minValue;
        [SerializeField, JsonProperty("maxValue")] private float _maxValue = 1f;
        [SerializeField] private float _value;

        public float value
        {
            get => _value;
            set => _value = Mathf.Clamp(value, _minValue, _maxValue);
        }
    }
}
