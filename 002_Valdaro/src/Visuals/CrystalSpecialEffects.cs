/*
 * Handles the gift reveal for a crystal lift effect by moving it to the local origin on x and y,
 * keeping its depth, and scaling it to 1.4.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Visuals
{
    public class CrystalSpecialEffects : LiftSpecialEffects
    {
        [UsedImplicitly]
        [SerializeField]
        private List<GameObject> _objectsToShowOnGifting;
        
        private Vector3 newPos;
        private bool showingAsGift;
        
        public override void ShowGiftRevealEffect()
        {
            transform.localPosition = new Vector3(0,0, transform.localPosition.z);
            transform.localScale = new Vector3(1.4f, 1.4f, 1.4f);
        }
    }
}
