// Stand-in for UnityEngine.CanvasGroup (Unity UI module): alpha, interactable and blocksRaycasts as
// state; a group that is not interactable blocks the Selectables under it.
namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        [SerializeField] private float _alpha = 1f;
        [SerializeField] private bool _interactable = true;
        [SerializeField] private bool _blocksRaycasts = true;

        public float alpha
        {
            get => _alpha;
            set => _alpha = Mathf.Clamp01(value);
        }

        public bool interactable
        {
            get => _interactable;
            set => _interactable = value;
        }

        public bool blocksRaycasts
        {
            get => _blocksRaycasts;
            set => _blocksRaycasts = value;
        }
    }
}
