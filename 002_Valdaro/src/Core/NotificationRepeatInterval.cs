/*
 * Lists repeat intervals from None, which is 0, through Minute up to Year, numbered in that order.
 */
namespace Valdaro.Core
{
    public enum NotificationRepeatInterval
    {
        None,
        Minute,
        Hour,
        Day,
        Week,
        Month,
        Year,
    }
}
