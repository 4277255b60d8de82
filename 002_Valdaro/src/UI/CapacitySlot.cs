/*
 * Drives one capacity slot in a layout row: it loads and unloads a passenger, resizes to the
 * passenger's weight, and hides or shows itself with fade and width tweens. A private State moves
 * through Available, Loaded, Unloading, Hiding, Hidden and Showing, while _loadedPassenger decides
 * IsAvailable and CurrentLoad. Tween completion callbacks finish each change, so starting a new
 * change kills the running tweens first. Emptied and hidden slots move to the end of their parent,
 * keeping filled slots at the front.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using Fox.UI;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class CapacitySlot : NorreVio
    {
        [UsedImplicitly] [SerializeField] private Image _colorImage;
        [UsedImplicitly] [SerializeField] private LayoutElement _layoutElement;
        [UsedImplicitly] [SerializeField] private List<CapacitySlotSetup> _slotSetups;
        [UsedImplicitly] [SerializeField] private CanvasGroup _group;
        [UsedImplicitly] [SerializeField] private Image _glare;

        private float _defaultWidth;
        private State _state;
        private IPassenger _loadedPassenger;

        private const float AnimationDuration = 0.3f;
        private const string DefaultName = "Vacant";
        private const string HiddenName = "Hidden";

        /// <summary>
        /// Only Available, Showing and Loaded have their own values; the transitional and hidden
        /// states all map to 10.
        /// </summary>
        public int Availability
        {
            get
            {
                switch (_state)
                {
                    case State.Available:
                        return 0;
                    case State.Showing:
                        return 1;
                    case State.Loaded:
                        return -1;
                    default:
                        return 10;
                }
            }
        }
        
        public bool IsAvailable => _loadedPassenger == null;
        public bool IsTaken => _loadedPassenger != null;
        /// <summary>
        /// Load above one: a weight-3 passenger gives 2, while an empty slot gives 0 - 1 = -1,
        /// clamped to 0.
        /// </summary>
        public int ExtraWeight => Mathf.Clamp(CurrentLoad - 1, 0, int.MaxValue);
        public int SiblingOrder => transform.GetSiblingIndex();

        public int CurrentLoad
        {
            get
            {
                if (_loadedPassenger == null)
                    return 0;

                return _loadedPassenger.Type.Weight;
            }
        }
        [UsedImplicitly]
        void Start()
        {
            // Captured once here, so Show can restore the width after Hide has shrunk it to zero.
            _defaultWidth = _layoutElement.preferredWidth;
            _colorImage.SetAlpha(0);
            if (IsAvailable)
                name = DefaultName;
        }

        public override string ToString() => $"{name}: {_state} ({SiblingOrder})";

        public void Load(IPassenger passenger)
        {
            // Killing tweens first stops an earlier Hide or Unload callback from overriding the
            // loaded state.
            KillAnimations();
            
            var profile = passenger.Profile;
            transform.name = passenger.Profile.Id;
            _state = State.Loaded;
            _loadedPassenger = passenger;
            _colorImage.DOKill();
            _colorImage.DOColor(profile.BaseColor, AnimationDuration);
            _group.DOFade(1, AnimationDuration);
            _glare.DOFade(1,0.1f);
            // Width comes from the setup whose Units equals the passenger's weight.
            SetCapacityUnits(passenger.Type.Weight);
        }

        public void Unload(bool isLastLoadedUnit)
        {
            _colorImage.DOKill();
            // The colour fades even on an empty slot, before the early return.
            _colorImage.DOFade(0, AnimationDuration);

            if (CurrentLoad == 0)
                return;
            
            name = DefaultName;
            _state = State.Unloading;

            // The last unit, weighing less than 2, stays in place at its size and turns Available
            // at once, skipping the shrink and regrow.
            if (isLastLoadedUnit && CurrentLoad < 2)
            {
                MakeAvailable();
                return;
            }
            
            _loadedPassenger = null;
            var tweener = SetCapacityUnits(0);
            // The width shrinks to the 0-unit setup, then Reset moves the slot to the end and
            // regrows it.
            tweener.OnComplete(Reset);
            _glare.DOFade(0, 0.1f);
            _group.DOFade(0, 0.15f);
        }

        public void IndicateFull()
        {
            transform.DOPunchScale(new Vector3(0.25f, 0.25f, 0.25f), 0.45f).SetDelay(0.5f).SetEase(Ease.OutBack);
        }

        public void IndicatePerfectUnload()
        {
            transform.DOPunchScale(new Vector3(0.25f, 0.25f, 0.25f), 0.45f).SetDelay(0.5f).SetEase(Ease.OutBack);
        }

        /// <summary>
        /// Hiding shrinks only the width, keeping the height, and sends the slot to the end once
        /// hidden.
        /// </summary>
        public void Hide()
        {
            KillAnimations();
            
            _state = State.Hiding;
            name = HiddenName;
            _group.DOFade(0, 0.15f);
            _glare.DOFade(0, 0.1f);
            _layoutElement.DOPreferredSize(new Vector2(0, _layoutElement.preferredHeight), AnimationDuration)
                .OnComplete(() =>
                {
                    _state = State.Hidden;
                    transform.SetAsLastSibling();
                });
        }

        private void KillAnimations()
        {
            _group.DOKill();
            _glare.DOKill();
            _layoutElement.DOKill();
        }

        public void Show()
        {
            // Only a hidden or hiding slot can be shown; any other state ignores the call.
            if (_state != State.Hidden && _state != State.Hiding)
                return;
            
            KillAnimations();
            
            name = DefaultName;
            _state = State.Showing;
            // The slot turns Available only when the fade-in ends, staying Showing until then.
            _group.DOFade(1, AnimationDuration).OnComplete(MakeAvailable);
            _glare.DOFade(1, 0.1f);
            _layoutElement.DOPreferredSize(new Vector2(_defaultWidth, _layoutElement.preferredHeight), AnimationDuration);
        }

        private void MakeAvailable()
        {
            _state = State.Available;
            _loadedPassenger = null;
        }

        private Tweener SetCapacityUnits(int units)
        {
            // First throws if no setup has exactly these units, so every weight, plus 0 and 1,
            // needs its own entry.
            var setup = _slotSetups.First(s => s.Units == units);
            var newSize = new Vector2(setup.Size, _layoutElement.preferredHeight);
            return _layoutElement.DOPreferredSize(newSize, AnimationDuration);
        }

        void Reset()
        {
            transform.SetAsLastSibling();
            
            // If Hide or Load ran while the shrink played, the state is no longer Unloading and
            // the slot is not regrown.
            if (_state != State.Unloading)
                return;
            
            // Regrows to the one-unit size and fades back in, then MakeAvailable ends the cycle.
            SetCapacityUnits(1);
            _group.DOFade(1, AnimationDuration).OnComplete(MakeAvailable);
            _glare.DOFade(1, 0.15f).SetDelay(0.15f);
        }

        public bool IsLoadedWith(IPassengerProfile profile)
        {
            if (!IsTaken)
                return false;

            // Matches by profile Id, not by passenger instance.
            return _loadedPassenger.Profile.Id == profile.Id;
        }
        
        private enum State
        {
            Available,
            Loaded,
            Unloading,
            Hiding,
            Hidden,
            Showing
        }

        [Serializable]
        public class CapacitySlotSetup
        {
            [SerializeField] [UsedImplicitly] private int _units;
            [SerializeField] [UsedImplicitly] private int _size;

            public int Units => _units;
            public int Size => _size;
        }
    }
}
