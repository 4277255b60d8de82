/*
 * Daily bonus coin widget. Init shows the localized bonus amount with a fade and a punch, and
 * Remove plays an exit effect, then raises DailyGiftCoinRemoved and destroys itself 2 s later.
 */
using System;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class DailyGiftCoin : NorreVio
    {
        [UsedImplicitly, SerializeField]
        private TextMeshProUGUI _label;
        [UsedImplicitly, SerializeField]
        private GameObject _endParticles;

        public event Action DailyGiftCoinRemoved;

        public TextMeshProUGUI Label => _label;
        
        [UsedImplicitly]
        public void Init()
        {
            _label.text = $"{ContentManager.GameConstants.DailyBonusCoins} {ScriptLocalization.CoinStore.Coins}";
            // The label fades in after 1 s, and the punch only starts once the fade completes.
            _label.DOFade(1, 0.5f).SetDelay(1.0f).OnComplete(() => _label.transform.DOPunchScale(Vector3.one * 0.3f, 0.45f).SetEase(Ease.OutBack));
        }

        public void Remove()
        {
            _label.DOFade(0, 0.3f);
            // Reparenting to this object and moving to the last sibling keeps the particles drawn
            // above the shrinking first child.
            _endParticles.transform.SetParent(transform);
            _endParticles.transform.SetAsLastSibling();
            _endParticles.SetActive(true);
            transform.GetChild(0).DOScale(0, 0.5f);
            Delay(2, DestroyObject);
        }

        private void DestroyObject()
        {
            // Listeners hear the event before the object is destroyed.
            DailyGiftCoinRemoved.SafeInvoke();
            Destroy(gameObject);
        }
    }
}
