// Stand-in for UnityEngine.TextAnchor: the corner a layout group aligns its children to (values as Unity
// numbers them).
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        LowerLeft = 6,
        LowerRight = 8
    }
}
