// Stand-in for UnityEngine.UI.InputField (Unity UI): named by the screens' input-field setup; no member
// of it is called.
namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
    }
}
