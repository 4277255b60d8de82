// Stand-in for UnityEngine.UI.ToggleGroup (Unity UI): keeps its enabled toggles and turns the others off
// when one turns on.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ToggleGroup : UIBehaviour
    {
        // Data sets it under Unity's name.
        [SerializeField, JsonProperty("allowSwitchOff")] private bool _allowSwitchOff;

        private readonly List<Toggle> _toggles = new List<Toggle>();

        internal bool AllowSwitchOff => _allowSwitchOff;

        internal void RegisterToggle(Toggle toggle)
        {
            if (!_toggles.Contains(toggle))
                _toggles.Add(toggle);
        }

        internal void UnregisterToggle(Toggle toggle)
        {
            _toggles.Remove(toggle);
        }

        internal bool AnyTogglesOn()
        {
            return _toggles.Any(t => t != null && t.isOn);
        }

        /// <summary>
        /// This stub does not check that the toggle belongs to the group, unlike Unity, which
        /// throws an ArgumentException for one that does not.
        /// </summary>
        internal void NotifyToggleOn(Toggle toggle, bool sendCallback)
        {
            foreach (var other in _toggles.ToList())
            {
                if (other == toggle || other == null)
                    continue;
                other.Set(false, sendCallback);
            }
        }

        public void SetAllTogglesOff()
        {
            var allowed = _allowSwitchOff;
            _allowSwitchOff = true;
            foreach (var toggle in _toggles.ToList())
            {
                if (toggle != null)
                    toggle.isOn = false;
            }
            _allowSwitchOff = allowed;
        }
    }
}
