/*
 * Holds inspector-assigned references for a passenger display (an image, a transform, a count
 * label, a layout element and a list of passenger setups) and exposes each one through a read-only
 * property; nothing here is set or changed at runtime.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class LevelInfoPassenger : MonoBehaviour
    {
        [SerializeField] private Image _image = null;
        [SerializeField] private Transform _transform = null;
        [SerializeField] private TMPro.TextMeshProUGUI _countLabel = null;
        [SerializeField] private LayoutElement _layout = null;
        [SerializeField] private List<UIPassengerSetup> _passengerSetups = null;

        public Image Image
        {
            get => _image;
        }

        public Transform Transform
        {
            get => _transform;
        }

        public TMPro.TextMeshProUGUI CountLabel
        {
            get => _countLabel;
        }

        public LayoutElement Layout
        {
            get => _layout;
        }

        /// <summary>
        /// Returns the serialized list itself, not a copy, so edits made through this property
        /// change this component's list.
        /// </summary>
        public List<UIPassengerSetup> PassengerSetups
        {
            get => _passengerSetups;
        }
    }
}
