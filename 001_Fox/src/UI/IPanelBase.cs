/*
 * Gives a panel a readable name.
 */
using UnityEngine;

namespace Fox.UI
{
    public interface IPanelBase
    {
        string Name { get; }
    }
}
