/*
 * States of a drag-triggered refresh, from Idle through Done. Disabled is -1, so it sorts below
 * Idle.
 */
namespace Fox.UI
{
    public enum RefreshDragState
    {
        Disabled = -1,
        Idle = 0,
        RefreshInitialized,
        RefreshReady,
        Refreshing,
        Cancelled,
        Done
    }
}
