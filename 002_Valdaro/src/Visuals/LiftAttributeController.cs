/*
 * Shows one speed icon for the lift. Setup hides every icon. HandleSpeedChanges fades all visible
 * icons out when no speed change is active. Otherwise it picks "Snail" for multipliers below 1 and
 * "Lightning" for the rest, and cross-fades from the currently active icon over 0.35 s.
 */
using DG.Tweening;
using Fox;
using Fox.Extensions;
using JetBrains.Annotations;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.Visuals
{
    public class LiftAttributeController : NorreVio
    {
        [UsedImplicitly]
        [SerializeField]
        private Attribute[] _attributes;

        public void Setup()
        {
            foreach (var t in _attributes)
            {
                t.Image.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// A multiplier of exactly 1 selects "Lightning"; an id not configured in _attributes
        /// throws ArgumentException.
        /// </summary>
        public void HandleSpeedChanges(bool hasAnyChangeActive, float speedMultiplier)
        {
            if (!hasAnyChangeActive)
            {
                foreach (var attribute in _attributes)
                {
                    if (attribute.Image.gameObject.activeSelf)
                    {
                        // Killing earlier tweens first stops a pending fade-in from overriding
                        // this fade-out.
                        attribute.Image.DOKill();
                        attribute.Image.DOFade(0f, 0.35f).OnComplete(()=> attribute.Image.gameObject.SetActive(false));
                    }
                }
                return;
            }

            var id = speedMultiplier < 1f ? "Snail" : "Lightning";
            var newAtt = _attributes.FirstOrDefault(t => t.Id == id);

            if(newAtt == null)
            {
                throw new ArgumentException($"Unknown SpeedMultiplierAttribute ID: {id}");
            }

            // Icons stay active until their fade-out completes, so one mid fade-out still counts
            // as current; the first active icon in array order wins.
            var oldAtt = _attributes.FirstOrDefault(a => a.Image.gameObject.activeSelf);

            if (oldAtt != null)
            {
                // Asking again for the icon already shown does nothing.
                if(oldAtt != newAtt)
                {
                    oldAtt.Image.DOKill();
                    oldAtt.Image.DOFade(0f, 0.35f).OnComplete(() => oldAtt.Image.gameObject.SetActive(false));

                    // Alpha is zeroed before activation so the icon never flashes at full opacity.
                    newAtt.Image.SetAlpha(0f);
                    newAtt.Image.gameObject.SetActive(true);

                    newAtt.Image.DOFade(1f, 0.35f);
                }
            }
            else
            {
                newAtt.Image.SetAlpha(0f);
                newAtt.Image.gameObject.SetActive(true);

                newAtt.Image.DOFade(1f, 0.35f);
            }
        }

        [Serializable]
        public class Attribute
        {
            public string Id;
            public Image Image;
        }
    }
}
