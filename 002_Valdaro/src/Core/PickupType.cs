/*
 * Lists eight pickup kinds numbered 0 to 7; General is 0 and is the default.
 */
namespace Valdaro.Core
{
    public enum PickupType
    {
        General,
        ColorSwap,
        InvertedControls,
        SpeedChange,
        TimeChange,
        GiftSharing,
        Coins,
        Lives
    }
}
