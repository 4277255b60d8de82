/*
 * Extends IColorProfile with read-only passenger settings: a depth offset, an integer Patience,
 * normal, blurred and share sprites, a share label color, run and walk speeds, and a same-profile
 * riding flag.
 */
using UnityEngine;

namespace Valdaro.Core
{
    public interface IPassengerProfile : IColorProfile
    {
        float DepthOffset { get; }
        int Patience { get; }

        Sprite NormalSprite { get; }
        Sprite BlurredSprite { get; }
        Sprite ShareImage { get; }
        Color ShareImageLabelBackgroundColor { get; }

        float RunSpeed { get; }
        float WalkSpeed { get; }
        bool OnlyRidesWithSameProfile { get; }
    }
}
