// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI): the current event system, its drag
// threshold and the selected object.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        [SerializeField] private int _pixelDragThreshold = 10;

        public static EventSystem current { get; private set; }

        public int pixelDragThreshold
        {
            get => _pixelDragThreshold;
            set => _pixelDragThreshold = value;
        }

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// Unlike Unity, which sends deselect and select events to the objects, this stub only
        /// stores the new selection.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            currentSelectedGameObject = selected;
        }

        private void OnEnable()
        {
            if (current == null)
                current = this;
        }

        private void OnDisable()
        {
            if (current == this)
                current = null;
        }
    }
}
