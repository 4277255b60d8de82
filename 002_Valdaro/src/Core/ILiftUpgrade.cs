/*
 * Reports two read-only integer upgrade counts, CapacityUpgrades and SpeedUpgrades.
 */
namespace Valdaro.Core
{
    public interface ILiftUpgrade
    {
        int CapacityUpgrades { get; }
        int SpeedUpgrades { get; }
    }
}
