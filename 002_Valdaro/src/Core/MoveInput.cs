/*
 * Lists three move inputs; None is 0, so a default value means no input.
 */
namespace Valdaro.Core
{
    public enum MoveInput
    {
        None,
        Up,
        Down
    }
}
