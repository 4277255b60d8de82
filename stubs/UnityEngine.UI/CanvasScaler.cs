// Stand-in for UnityEngine.UI.CanvasScaler (Unity UI): scales with the screen size against its reference
// resolution and writes the result into its Canvas's scaleFactor each frame.
using Newtonsoft.Json;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] private Vector2 _referenceResolution = new Vector2(800f, 600f);
        // 0 matches the width, 1 the height, between blends the two (in log space).
        [SerializeField, JsonProperty("matchWidthOrHeight")] private float _matchWidthOrHeight;

        public Vector2 referenceResolution
        {
            get => _referenceResolution;
            set => _referenceResolution = value;
        }

        private void Update()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null || _referenceResolution.x <= 0f || _referenceResolution.y <= 0f || Screen.width <= 0 || Screen.height <= 0)
                return;
            var logWidth = Mathf.Log(Screen.width / _referenceResolution.x, 2f);
            var logHeight = Mathf.Log(Screen.height / _referenceResolution.y, 2f);
            canvas.scaleFactor = Mathf.Pow(2f, Mathf.Lerp(logWidth, logHeight, _matchWidthOrHeight));
        }
    }
}
