/*
 * Wraps a "Seat" GameObject created under a lift transform at a local position. Load optionally
 * moves it to a forced position and hands it to the passenger's visual. Unload forgets the
 * passenger and returns the seat to its original local position. Occupancy is judged from the
 * transform's children, not from the stored passenger.
 */
using Valdaro.Gameplay;
using UnityEngine;
using Fox.Extensions;
using Vector3 = UnityEngine.Vector3;

namespace Valdaro.Visuals
{
    public class LiftSeat
    {
        private readonly Transform _transform;
        private bool _isHeroSeat;
        private IPassenger _passenger;
        private Vector3 _defaultPosition;
        private Vector3? _forcedPosition;

        public Vector3 Position => _transform.position;

        public Transform Transform => _transform;

        /// <summary>
        /// True when any child transform exists, independent of _passenger.
        /// </summary>
        public bool IsTaken => _transform.childCount > 0;

        public bool IsHeroSeat => _isHeroSeat;

        /// <summary>
        /// Zero when the last Load passed no forced position.
        /// </summary>
        public Vector3 ExpectedOffset => _forcedPosition == null ? Vector3.zero : _forcedPosition.Value;

        public LiftSeat(Vector3 p, Transform parent, bool isHeroSeat = false)
        {
            _transform = new GameObject("Seat").transform;
            _transform.parent = parent;
            _transform.ResetLocal();
            _transform.localPosition = p;
            _isHeroSeat = isHeroSeat;
            _defaultPosition = p;
            if (isHeroSeat) _transform.name += " (hero)";
        }

        /// <summary>
        /// The default position is kept, so Unload returns to the construction position under the
        /// new parent.
        /// </summary>
        public void Reparent(Transform seatParent, Vector3 seatPosition)
        {
            _transform.parent = seatParent;
            _transform.localPosition = seatPosition;
        }

        public void Unload()
        {
            _passenger = null;
            _transform.localPosition = _defaultPosition;
        }

        /// <summary>
        /// A null forcedPosition keeps the seat where it is but still clears the stored forced
        /// position.
        /// </summary>
        public void Load(IPassenger passenger, Vector3? forcedPosition)
        {
            if (forcedPosition != null)
            {
                _transform.localPosition = forcedPosition.Value;
            }
            _forcedPosition = forcedPosition;
            _passenger = passenger;
            passenger.Visual.AssignSeat(this);
        }
    }
}
