/*
 * Enums for how a screen transitions in and from which side. Inherit is -1, and FromRight and
 * FromLeft are +1 and -1, so they can serve as a sign for direction.
 */
namespace Fox.UI
{
    public enum ScreenInTransitionMode
    {
        Inherit = -1,
        Default,
        Overlay,
        PanelControlled,
        Fade
    }

    public enum ScreenAnimationDirection
    {
        FromRight = 1,
        FromLeft = -1
    }
}
