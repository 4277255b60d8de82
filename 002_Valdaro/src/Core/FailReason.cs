/*
 * Lists three failure reasons numbered 0 to 2; EndlessModeDeath is the default.
 */
namespace Valdaro.Core
{
    public enum FailReason
    {
        EndlessModeDeath,
        TooManyDead,
        TimeDepleted,
    }
}
