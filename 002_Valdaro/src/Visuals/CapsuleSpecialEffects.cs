/*
 * Sets a lift capsule's animator flags from how far it moved vertically since the last frame. A
 * gift reveal stops this, shows extra objects and holds the capsule in the going-up state.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Visuals
{
    public class CapsuleSpecialEffects : LiftSpecialEffects
    {
        [UsedImplicitly]
        [SerializeField]
        private List<GameObject> _objectsToShowOnGifting;

        private Vector3 newPos;
        private bool showingAsGift;

        public override void ShowGiftRevealEffect()
        {
            foreach (var o in _objectsToShowOnGifting)
            {
                o.SetActive(true);
            }
            // Update returns early once this is set, so the motion check never overwrites these
            // flags.
            showingAsGift = true;
            Animator.SetBool("Open", false);
            Animator.SetBool("IsGoingUp", true);
        }

        private void Start()
        {
            newPos = transform.position;
        }

        private void Update()
        {
            if (showingAsGift)
                return;
            // Movement under 0.01 counts as standing still. A move from y=5.00 to 5.02 reads as
            // rising, while a move to 5.005 clears both flags.
            if (newPos.y + 0.01f < transform.position.y)
            {
                Animator.SetBool("IsGoingUp", true);
                Animator.SetBool("IsGoingDown", false);
            }
            else if (newPos.y - 0.01f > transform.position.y)
            {
                Animator.SetBool("IsGoingUp", false);
                Animator.SetBool("IsGoingDown", true);
            }
            else
            {
                Animator.SetBool("IsGoingUp", false);
                Animator.SetBool("IsGoingDown", false);
            }
            newPos = transform.position;
        }
    }
}
