/*
 * Lists stage sources; Default is 0, followed by DebugLibrary and DebugStage.
 */
namespace Valdaro.Core
{
    public enum StageSource
    {
        Default,
        DebugLibrary,
        DebugStage,
    }
}
