/*
 * Heart icon in the life tally that holds its fill image, a consumed flag and a pickup target
 * transform. It registers itself with TrailManager in Awake and deregisters in OnDestroy, so it
 * stays registered for exactly its lifetime.
 */
using JetBrains.Annotations;
using Valdaro.Gameplay;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class UILife : MonoBehaviour
    {
        [UsedImplicitly, SerializeField] private Image _fillImage;
        [UsedImplicitly, SerializeField] private bool _consumed;
        [UsedImplicitly, SerializeField] private Transform _pickupTarget;

        public Transform PickupTarget => _pickupTarget;

        private void Awake()
        {
            TrailManager.RegisterHeartTallyIcon(this);
        }

        private void OnDestroy()
        {
            TrailManager.DeregisterHeartTallyIcon(this);
        }

        public Image FillImage => _fillImage;

        public bool Consumed
        {
            get { return _consumed; }
            set { _consumed = value; }
        }
    }
}
