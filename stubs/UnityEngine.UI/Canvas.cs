// Stand-in for UnityEngine.Canvas and RenderMode (Unity UI module): render mode, camera and scale
// factor as state; nothing is drawn.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1
    }

    public class Canvas : Behaviour
    {
        [SerializeField] private RenderMode _renderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private Camera _worldCamera;
        [SerializeField] private float _scaleFactor = 1f;

        public RenderMode renderMode
        {
            get => _renderMode;
            set => _renderMode = value;
        }

        // A nested canvas renders through its root canvas's camera.
        public Camera worldCamera
        {
            get => _worldCamera != null || transform.parent == null ? _worldCamera : transform.parent.GetComponentInParent<Canvas>()?.worldCamera;
            set => _worldCamera = value;
        }

        // Screen pixels per canvas unit; a CanvasScaler on the same object keeps it in step with the screen.
        public float scaleFactor
        {
            get => _scaleFactor;
            set => _scaleFactor = value;
        }

        public static void ForceUpdateCanvases()
        {
            // Nothing is laid out or drawn here, so no canvas has pending work to flush.
        }
    }
}
