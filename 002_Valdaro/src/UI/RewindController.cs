using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.UI
{
    /// <summary>
    /// Spins its transform backwards while enabled; the HUD enables it during an objective skip.
    /// </summary>
    public class RewindController : MonoBehaviour
    {
        [UsedImplicitly, SerializeField]
        private float _degreesPerSecond = 360f;

        private float _angle;

        [UsedImplicitly]
        private void OnEnable()
        {
            _angle = 0f;
        }

        [UsedImplicitly]
        private void Update()
        {
            _angle += _degreesPerSecond * Time.deltaTime;
            transform.localRotation = Quaternion.Euler(0f, 0f, _angle);
        }
    }
}
