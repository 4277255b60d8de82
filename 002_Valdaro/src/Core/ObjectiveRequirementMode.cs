/*
 * Lists three requirement modes: Static, which is 0 and the default, then Generated and Endless.
 */
namespace Valdaro.Core
{
    public enum ObjectiveRequirementMode
    {
        Static,
        Generated,
        Endless
    }
}
