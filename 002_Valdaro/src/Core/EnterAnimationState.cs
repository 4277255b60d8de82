/*
 * Lists three entry animation states; EnterFromStanding is 0 and is the default.
 */
namespace Valdaro.Core
{
    public enum EnterAnimationState
    {
        EnterFromStanding,
        EnterFromWalking,
        EnterFromRunning
    }
}
