// Stand-in for UnityEngine.UI.Slider (Unity UI): a value clamped to its range; a changed value raises
// onValueChanged (its Inspector-wired calls too); nothing is drawn.
using System;
using Newtonsoft.Json;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        // Data sets the range under Unity's names (give them before "value").
        [SerializeField, JsonProperty("minValue")] private float _minValue;
        [SerializeField, JsonProperty("maxValue")] private float _maxValue = 1f;
        [SerializeField] private float _value;
        [SerializeField] private SliderEvent _onValueChanged = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get => _onValueChanged;
            set => _onValueChanged = value;
        }

        public float value
        {
            get => _value;
            set
            {
                var clamped = Mathf.Clamp(value, _minValue, _maxValue);
                if (clamped == _value)
                    return;
                _value = clamped;
                _onValueChanged.Invoke(clamped);
            }
        }
    }
}
