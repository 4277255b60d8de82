/*
 * Data holders for passenger UI entries. UIPassenger exposes the image, label, layout and offset
 * references set in the inspector, plus a count, type and profile that callers assign at runtime.
 * UIPassengerSetup pairs a passenger type id with a float size.
 */
using System.Collections.Generic;
using Valdaro.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;

namespace Valdaro.UI
{
    public class UIPassenger : MonoBehaviour
    { 
        [SerializeField]
        private IPassengerType _type;

        [SerializeField]
        private IPassengerProfile _profile;

        [SerializeField]
        private Image _toggleImage;

        [SerializeField]
        private Image _typeImage;

        [SerializeField]
        private RectTransform _offset;

        [SerializeField]
        private LayoutElement _layout;

        [SerializeField]
        private TextMeshProUGUI _countLabel;

        [UsedImplicitly, SerializeField] 
        private List<UIPassengerSetup> _passengerSetups;

        /// <summary>
        /// Count is an auto-property and is not serialized, so it starts at 0 on each instance
        /// until a caller sets it.
        /// </summary>
        public int Count { get; set; }
        public IPassengerType Type { get { return _type; } set { _type = value; }}
        public IPassengerProfile Profile { get { return _profile; } set { _profile = value; }}
        public Image ToggleImage => _toggleImage;

        public RectTransform Offset => _offset;

        public Image TypeImage => _typeImage;

        public TextMeshProUGUI CountLabel => _countLabel;

        public LayoutElement Layout => _layout;

        public List<UIPassengerSetup> PassengerSetups => _passengerSetups;
    }


    [System.Serializable]
    public class UIPassengerSetup
    {
        [UsedImplicitly, SerializeField, PassengerTypeId] 
        private string _type;
        [UsedImplicitly, SerializeField] 
        private float _size;

        public string Type => _type;
        public float Size => _size;
    }
}
