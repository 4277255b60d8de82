/*
 * Coin balance display that follows the coin manager's BalanceChanged event and animates the label
 * from the old balance to the new one. Awake picks the layout setup that matches the configured
 * type, subscribes to the event and registers the coin icon with TrailManager. OnDestroy undoes
 * both the subscription and the registration. The label's parent rect widens with the number of
 * characters in the formatted balance, and an optional button opens the coin store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fox;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Valdaro.UI
{
    public class CoinTally : NorreVio
    {
        public enum CoinTallyType
        {
            WithAddCoinsButton,
            NoAddCoinsButton,
        }
        
        /// <summary>
        /// Layout values for each tally type. Awake uses the first entry whose type matches
        /// _coinTallyType.
        /// </summary>
        [Serializable]
        public class CoinTallySetup
        {
            [UsedImplicitly, SerializeField]
            private string _name;
            [UsedImplicitly, SerializeField]
            private CoinTallyType _coinTallyType;
            [UsedImplicitly, SerializeField]
            private Vector2 _size;
            [UsedImplicitly, SerializeField]
            private float _margin;
            [UsedImplicitly, SerializeField]
            private float _spacing;
            [UsedImplicitly, SerializeField]
            private Button _button;
            
            public CoinTallyType CoinTallyType => _coinTallyType;
            public Vector2 Size => _size;
            public float Margin => _margin;
            public float Spacing => _spacing;
            public Button Button => _button;
        }
        
        [UsedImplicitly, SerializeField]
        private CoinTallyType _coinTallyType;
        [UsedImplicitly, SerializeField]
        private TextMeshProUGUI _label;
        [UsedImplicitly, SerializeField]
        private Color _color;
        [UsedImplicitly, SerializeField]
        private GameObject _addImage;
        [UsedImplicitly, SerializeField]
        private List<CoinTallySetup> _coinTallySetups;
        /// <summary>
        /// Optional. It is only registered with TrailManager when assigned.
        /// </summary>
        [UsedImplicitly, SerializeField]
        private Transform _coinIcon;

        private ICoinManager _coinManager;
        private RectTransform _coinTallyRect;
        private float _coinTallyStartSize;
        private CoinTallySetup _currentCoinTallySetup;
        private Color _startColor;

        private void Awake()
        {
            _coinManager = this.GetCoinManager();

            // A missing setup is a configuration error, so Awake stops with an exception instead
            // of failing later in SetCoinTallyValue.
            _currentCoinTallySetup = _coinTallySetups.FirstOrDefault(v => v.CoinTallyType == _coinTallyType);

            if (_currentCoinTallySetup == null)
            {
                throw new InvalidOperationException($"Coin Tally setup for {_coinTallyType} not found");
            }

            if (_coinTallyType == CoinTallyType.NoAddCoinsButton)
            {
                _addImage.SetActive(false);
            }

            _coinManager.BalanceChanged += CoinBalanceChanged;

            _coinTallyRect = _label.transform.parent.GetComponent<RectTransform>();
            // Base width for a single character; see SetCoinTallyValue.
            _coinTallyStartSize = _currentCoinTallySetup.Size.x;

            _startColor = _label.color;

            if (_coinIcon != null)
            {
                TrailManager.RegisterCoinTallyTransform(_coinIcon);
            }
        }

        private void OnEnable()
        {
            // Resyncs the label on each enable. This also covers balance changes that
            // AnimateCoinBalance skipped while the object was inactive.
            SetCoinTallyValue(_coinManager.CurrentBalance);

            if (_currentCoinTallySetup.Button != null)
            {
                _currentCoinTallySetup.Button.SafeAddListenerWithTap(() =>
                {
                    this.GetSoundManager().PlayClip("CoinStoreOpen");
                    this.GetScreenManager().ShowScreenNoAudio<CoinStorePanel>();
                });
            }
        }

        private void SetCoinTallyValue(int value)
        {
            _label.text = $"{value:n0}".Replace("\u00A0", ",");

            // Width grows by Spacing for each character beyond the first, separators included.
            // With Size.x 100 and Spacing 20, "1,234" has 5 characters and gives 100 + 4 × 20 =
            // 180.
            _coinTallyRect.sizeDelta = new Vector2(_coinTallyStartSize + (_label.text.Length - 1) * _currentCoinTallySetup.Spacing, _coinTallyRect.sizeDelta.y);

            _label.margin = new Vector4(0, 0, _currentCoinTallySetup.Margin, 0);
        }

        /// <summary>
        /// Recomputes the width from the label's current text without changing the text itself.
        /// </summary>
        public void UpdateRectSize()
        {
            _coinTallyRect.sizeDelta = new Vector2(_coinTallyStartSize + (_label.text.Length - 1) * _currentCoinTallySetup.Spacing, _coinTallyRect.sizeDelta.y);
            _label.margin = new Vector4(0, 0, _currentCoinTallySetup.Margin, 0);
        }
        
        /// <summary>
        /// Shows the balance minus offset, then counts up to the real balance after delay. With
        /// balance 500 and offset 100, the label jumps to 400 and animates to 500.
        /// </summary>
        public void SetManualDisplayValue(int offset, float delay)
        {
            var oldValue = _coinManager.CurrentBalance - offset;
            SetCoinTallyValue(oldValue);
            AnimateCoinBalance(oldValue, _coinManager.CurrentBalance, delay);
        }

        private void CoinBalanceChanged(CoinBalanceChangedData obj)
        {
            // Purchase credits start their animation 1 s late. Other reasons start at once, and
            // every reason uses the event's duration.
            var delay = obj.Reason == BalanceChangeReason.Purchase ? 1.0f : 0.0f;
            var animationDuration = obj.Duration;
            AnimateCoinBalance(obj.OldBalance, obj.NewBalance, delay, animationDuration);
        }

        private void AnimateCoinBalance(int oldValue, int newValue, float initialDelay, float duration = 1f)
        {
            // Inactive tallies skip the animation; OnEnable sets the current value when they are
            // shown again.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            // The first child of the label's parent is pulsed to 1.3× and back, each half taking
            // 0.4 s.
            var coinIcon = _label.transform.parent.GetChild(0);
            coinIcon.DOScale(Vector3.one * 1.3f, 0.4f).SetEase(Ease.OutSine).SetDelay(initialDelay).OnComplete(() => coinIcon.DOScale(Vector3.one, 0.4f).SetEase(Ease.InSine));
            // Only increases tint the label. The count's completion callback restores the starting
            // colour in both cases.
            if (newValue > oldValue)
            {
                _label.DOColor(_color, 0.25f).SetDelay(initialDelay);
            }
            _label.CountLabelToValue(oldValue, newValue, duration, initialDelay, true, true, "", "", ()=> _label.DOColor(_startColor, 0.25f));
        }

        private void OnDestroy()
        {
            // Restores the colour in case a count was cut off while tinted.
            _label.color = _startColor;
            TrailManager.DeregisterCoinTallyTransform(_coinIcon);
            _coinManager.BalanceChanged -= CoinBalanceChanged;
        }
    }
}
