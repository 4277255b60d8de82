/*
 * A fixed colour profile with a white base colour, the id "Neutral" and IsNeutral set to true.
 */
using UnityEngine;

namespace Valdaro.Core
{
    public class NeutralPlatformColor : IColorProfile
    {
        public Color  BaseColor         => Color.white;
        private const string NeutralId = "Neutral";
        public        string Id         => NeutralId;
        public bool   IsNeutral         => true;
    }
}
