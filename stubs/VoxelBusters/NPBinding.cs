// Stand-in for VoxelBusters Native Plugins' entry point (NPBinding, in the global namespace): one
// instance of each service the project reaches through it.
using VoxelBusters.NativePlugins;
using VoxelBusters.NativePlugins.Sharing;

public static class NPBinding
{
    public static GameServices GameServices { get; } = new GameServices();

    public static NotificationService NotificationService { get; } = new NotificationService();

    public static NativeUI UI { get; } = new NativeUI();

    public static SharingService Sharing { get; } = new SharingService();

    public static UtilityService Utility { get; } = new UtilityService();
}

namespace VoxelBusters.NativePlugins
{
    /// <summary>
    /// Native popover placement; there is no screen here, so there is nothing to place.
    /// </summary>
    public class NativeUI
    {
        public void SetPopoverPointAtLastTouchPosition()
        {
        }
    }
}
