/*
 * Fixes ItemScroller's item type to SelectableMenuLift and adds no members of its own.
 */
using Valdaro.Core;

namespace Valdaro.UI
{
    public class LiftScroller : ItemScroller<SelectableMenuLift>
    {
    }
}
