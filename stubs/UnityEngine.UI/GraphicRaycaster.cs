// Stand-in for UnityEngine.UI.GraphicRaycaster (Unity UI): only its enabled flag; the host finds the
// UI object under a tap itself.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
