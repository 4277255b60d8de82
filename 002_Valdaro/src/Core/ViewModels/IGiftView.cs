/*
 * Provides a read-only gift view: Id, GiftType, in-game currency amount, gift name and units
 * given.
 */
using Valdaro.Core.Data;

namespace Valdaro.Core.ViewModels
{
    public interface IGiftView
    {
        string Id { get; }

        GiftType Type { get; }

        int InGameCurrency { get; }

        string GiftName { get; }

        int UnitsGiven { get; }
    }
}
