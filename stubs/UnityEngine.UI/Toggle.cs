// Stand-in for UnityEngine.UI.Toggle (Unity UI): isOn with onValueChanged; a click flips it; in a
// ToggleGroup, turning one on turns the others off.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler
    {
        /// <summary>
        /// Lacks the Serializable attribute that Unity's ToggleEvent carries.
        /// </summary>
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private bool _isOn;
        [SerializeField] private ToggleGroup _group;
        [SerializeField] private ToggleEvent _onValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged
        {
            get => _onValueChanged;
            set => _onValueChanged = value;
        }

        public bool isOn
        {
            get => _isOn;
            set => Set(value, true);
        }

        public ToggleGroup group
        {
            get => _group;
            set
            {
                if (_group != null)
                    _group.UnregisterToggle(this);
                _group = value;
                if (_group != null && IsActive())
                    _group.RegisterToggle(this);
                if (_group != null && _isOn && IsActive())
                    _group.NotifyToggleOn(this, true);
            }
        }

        internal void Set(bool value, bool sendCallback)
        {
            if (_isOn == value)
                return;
            _isOn = value;
            if (_group != null && _group.isActiveAndEnabled && IsActive())
            {
                // In a group that may not be left empty, the last toggle on stays on.
                if (_isOn || (!_group.AnyTogglesOn() && !_group.AllowSwitchOff))
                {
                    _isOn = true;
                    _group.NotifyToggleOn(this, sendCallback);
                }
            }
            if (sendCallback)
                _onValueChanged.Invoke(_isOn);
        }

        /// <summary>
        /// Any pointer button flips the toggle in this stub, unlike Unity, which ignores clicks
        /// from all but the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
                return;
            isOn = !isOn;
        }

        private void OnEnable()
        {
            if (_group != null)
                _group.RegisterToggle(this);
        }

        private void OnDisable()
        {
            if (_group != null)
                _group.UnregisterToggle(this);
        }
    }
}
