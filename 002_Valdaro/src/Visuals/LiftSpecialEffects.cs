/*
 * Abstract animator holder; subclasses must implement the gift reveal effect.
 */
using Fox;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Visuals
{
    public abstract class LiftSpecialEffects : NorreVio
    {
        [UsedImplicitly]
        [SerializeField]
        private Animator _animator;

        public Animator Animator => _animator;

        public abstract void ShowGiftRevealEffect();
    }
}
