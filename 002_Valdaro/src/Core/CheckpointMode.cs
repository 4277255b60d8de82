/*
 * Lists checkpoint modes; Disabled is 0, so it is the default value.
 */
namespace Valdaro.Core
{
    public enum CheckpointMode
    {
        Disabled,
        StartOfStage,
        StartOfObjective,
    }
}
