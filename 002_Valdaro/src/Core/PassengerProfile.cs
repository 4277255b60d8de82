/*
 * Serialized description of one passenger colour: its base colour, patience, walking and running
 * speeds, depth offset, sprites and share-image styling. Profiles compare equal by base colour
 * alone, and the hash code uses the same colour, so hashed collections treat them consistently.
 */
using I2.Loc;
using UnityEngine;

namespace Valdaro.Core
{
    [System.Serializable]
    public class PassengerProfile : IPassengerProfile
    {
        [SerializeField]
        private string _id;
        [SerializeField]
        private Color _baseColor;
        [SerializeField]
        private int _patience;
        [SerializeField]
        private float _walkSpeed;
        [SerializeField]
        private float _runSpeed;

        [SerializeField]
        private float _depthOffset;

        [SerializeField]
        private Sprite _normalSprite;

        [SerializeField]
        private Sprite _blurredSprite;

        [SerializeField]
        private Sprite _shareImage;

        [SerializeField]
        private Color _shareImageLabelBackgroundColor;

        [SerializeField]
        private bool _onlyRidesWithSameProfile;

        /// <summary>
        /// Colour ids available as constants; a profile's Id comes from serialized data and is not
        /// checked against them.
        /// </summary>
        public const string Blue   = "Blue";
        public const string Green  = "Green";
        public const string Yellow = "Yellow";
        public const string Orange = "Orange";
        public const string Red    = "Red";
        public const string Purple = "Purple";

        public bool   OnlyRidesWithSameProfile => _onlyRidesWithSameProfile;
        public Color  BaseColor                => _baseColor;
        public string Id                       => _id;
        public bool   IsNeutral                => false;
        public int    Patience                 => _patience;
        public float  WalkSpeed                => _walkSpeed;
        public float  RunSpeed                 => _runSpeed;
        public float DepthOffset => _depthOffset;

        public Sprite NormalSprite => _normalSprite;
        public Sprite BlurredSprite => _blurredSprite;
        public Sprite ShareImage => _shareImage;
        public Color  ShareImageLabelBackgroundColor => _shareImageLabelBackgroundColor;

        /// <summary>
        /// Any object that is not an IColorProfile becomes null here and so compares unequal, since
        /// this instance is never null.
        /// </summary>
        public override bool Equals(object obj) => Equals(this, obj as IColorProfile);

        public override int GetHashCode() => BaseColor.GetHashCode();

        public override string ToString() => Id;

        /// <summary>
        /// Two nulls are equal and a single null is unequal; otherwise only BaseColor matters.
        /// Profiles with different ids but the same colour are equal, and so is
        /// NeutralPlatformColor against a white profile.
        /// </summary>
        public bool Equals(IColorProfile x, IColorProfile y) {
            if (x == null && y != null) return false;
            if (y == null && x != null) return false;
            if (x != null)              return x.BaseColor.Equals(y.BaseColor);

            return true;
        }
    }
}
