// Stand-in for UnityEngine.RectTransformUtility (Unity UI module): PixelAdjustRect gives the rect of a
// RectTransform; canvases here are not pixel-perfect, so nothing is snapped.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas)
        {
            return rectTransform.rect;
        }
    }
}
