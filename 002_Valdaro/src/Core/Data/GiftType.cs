/*
 * Lists gift kinds with explicit values; None is 0, and Other jumps to 10.
 */
namespace Valdaro.Core.Data
{
    public enum GiftType
    {
        None = 0,

        InGameCurrency = 1,
        PowerUp = 2,

        Other = 10
    }
}
