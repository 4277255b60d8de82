/*
 * Lists two entry animation modes, by curve or by tween; ControlledByCurve is the default.
 */
namespace Valdaro.Core
{
    public enum EnterAnimationType
    {
        ControlledByCurve,
        ControlledByTween,
    }
}
