/*
 * Drives one in-game power-up button. Setup stores the game manager, subscribes to its pause,
 * game-over and completion events, and shows either an owned state with a usage count or a
 * not-owned state. Tapping an owned button while the current objective runs consumes a usage
 * through the manager, shows the power-up's tooltip, starts an endless wobble and listens for
 * state changes on the returned power-up. Those state changes drive the countdown circle and
 * decide when the button works again.
 */
using System;
using System.Collections;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using static Valdaro.Gameplay.PowerUpImplementation;
using Valdaro.Services;
using Valdaro.User;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Valdaro.UI {
public class PowerUpButton : NorreVio {
    [UsedImplicitly, SerializeField] private Button _button;
    [UsedImplicitly, SerializeField] private Image _image;
    [UsedImplicitly, SerializeField] private Image _icon;
    [UsedImplicitly, SerializeField] private Image _badgeImage;
    [UsedImplicitly, SerializeField] private TextMeshProUGUI _countLabel;
    [UsedImplicitly, SerializeField] private Image _timeLeftCircle;
    [UsedImplicitly, SerializeField] private Image _toolTip;
    [UsedImplicitly, SerializeField] private TextMeshProUGUI _toolTipLabel;
    [UsedImplicitly, SerializeField] private Button _toolTipButton;
    /// <summary>
    /// Set only when Setup finds at least one remaining usage; it stays null for a not-owned
    /// button.
    /// </summary>
    private IUserPowerUp _currentPowerUp;
    private IGameManager _gameManager;
    /// <summary>
    /// The manager returns a new one on each consume, and its RemainingTime sets the countdown
    /// length once it turns Active.
    /// </summary>
    private IInGamePowerUp _currentInGamePowerUp;
    private PowerUp _powerUp;
    private Tweener _timeLeftAnimation;
    private ValdaroScreenManager _screenManager;
    private Sequence _toolTipAnimation;
    private Coroutine _toolTipEnumerator;

    public void Setup(PowerUp powerUp, IUserPowerUp userPowerUp, IGameManager manager, ValdaroScreenManager screenManager) {
      _screenManager = screenManager;
      _gameManager = manager;
      _toolTip.transform.localScale = Vector3.zero;
      _toolTip.gameObject.SetActive(false);
      _toolTipButton.SafeAddListenerWithBackTap(() => HideToolTip());
      manager.Paused += Paused;
      manager.UnPaused += Unpaused;
      manager.GameOver += GameOver;
      manager.ObjectiveCompleted += ObjectiveCompleted;
      manager.StageCompleted += StageCompleted;

      _powerUp = powerUp;
      _badgeImage.gameObject.SetActive(true);
      // A missing record and zero usages both count as not owned, and the owned setup below is
      // skipped.
      if (userPowerUp == null || userPowerUp.RemainingUsages < 1){
        SetupNotOwnedPowerUp(powerUp, manager);
        return;
      }
      _countLabel.text = userPowerUp.RemainingUsages.ToString();
      _icon.sprite = powerUp.Icon;
      ResetTimeIndicator();

      _currentPowerUp = userPowerUp;
      _button.SafeAddListenerWithBackTap(() => {
        if (!manager.StageSession.CurrentObjective.IsActiveAndRunning){
          return;
        }

        // Turned off before consuming, so the same tap can't spend a second usage while this one
        // is pending.
        _button.interactable = false;

        _currentInGamePowerUp = manager.ConsumePowerUp(userPowerUp.PowerUp);
        IndicatePending();
        _currentInGamePowerUp.StateChanged += StateChanged;
      });
    }

    /// <summary>
    /// Returns the button to its idle look and turns input on. If _currentPowerUp is null, the
    /// lifted comparison is false and the not-owned state is applied.
    /// </summary>
    public void UpdatePowerUpButton() {
      _toolTip.transform.localScale = Vector3.zero;
      _toolTip.gameObject.SetActive(false);
      _image.transform.DOKill();
      _image.transform.localRotation = Quaternion.identity;
      _button.interactable = true;
      if (_currentPowerUp?.RemainingUsages >= 1) return;
      SetupNotOwnedPowerUp(_powerUp, _gameManager);
    }

    private void StageCompleted(StageCompletedData obj) {
      _button.interactable = false;
      HideToolTip();
    }

    private void ObjectiveCompleted(ObjectiveCompletedData obj) {
      _button.interactable = false;
      HideToolTip();
    }

    private void GameOver(ObjectiveFailedData obj) {
      _button.interactable = false;
      HideToolTip();
    }

    /// <summary>
    /// In this state a tap only shows the not-owned tooltip for 4 seconds. The close rule finds no
    /// usable record and re-enables the button.
    /// </summary>
    private void SetupNotOwnedPowerUp(PowerUp powerup, IGameManager manager) {
      _button.interactable = true;
      _image.sprite = ContentManager.PowerUps.Constants.NotOwnedSprite;
      _badgeImage.gameObject.SetActive(false);
      _icon.sprite = powerup.NotOwnedIcon;
      _countLabel.text = "-";
      ResetTimeIndicator();
      _button.SafeAddListenerWithBackTap(() => {
        if (!manager.StageSession.CurrentObjective.IsActiveAndRunning){
          return;
        }
        _button.interactable = false;
        ShowToolTip(ScriptLocalization.PowerUps.PowerUpNotOwned, 4f);
      });
    }

    private void ShowToolTip(string text, float duration, bool fromLastPowerUpUsed=false) {
      _toolTip.gameObject.SetActive(true);
      _toolTipLabel.text = text;
      _toolTipButton.interactable = true;
      _toolTip.transform.DOScale(1f, 0.7f).SetEase(_screenManager.ButtonAnimationCurve);
      _toolTipEnumerator = StartCoroutine(HideToolTipAsync(duration, fromLastPowerUpUsed));
    }

    private IEnumerator HideToolTipAsync(float duration, bool fromLastPowerUpUsed=false) {
      var start = Time.time;
      while (true) {
        if (Time.time - start > duration) {
          break;
        }

        yield return null;
      }
      // && binds tighter than ||, so the button comes back when there is no user record, or when
      // no usages remain and the tooltip didn't come from spending the last one. Example: 0 usages
      // with fromLastPowerUpUsed true stays disabled, and 2 usages is never re-enabled here.
      _toolTip.transform.DOScale(0f, 0.2f).OnComplete(() => {
        if (_gameManager.GetUserPowerup(_powerUp) == null ||
            _gameManager.GetUserPowerup(_powerUp).RemainingUsages < 1 && !fromLastPowerUpUsed){
          _button.interactable = true;
        }
      });
    }

    /// <summary>
    /// Used for pause, game end, objective or stage completion, a tooltip tap and activation. The
    /// timed close is stopped, any scale tween is killed, and then the same re-enable rule applies.
    /// </summary>
    private void HideToolTip(bool fromLastPowerUpUsed=false) {
      if (_toolTipEnumerator != null) {
        StopCoroutine(_toolTipEnumerator);
      }
      _toolTipButton.interactable = false;
      _toolTip.transform.DOKill();
      _toolTip.transform.DOScale(0f, 0.1f).OnComplete(() => {
        _toolTip.gameObject.SetActive(false);
        if (_gameManager.GetUserPowerup(_powerUp) == null ||
            _gameManager.GetUserPowerup(_powerUp).RemainingUsages < 1 && !fromLastPowerUpUsed){
          _button.interactable = true;
        }
      });
    }

    private void Unpaused() {
      _timeLeftAnimation.Play();
    }

    private void Paused(PausedData obj) {
      HideToolTip();
      _timeLeftAnimation.Pause();
    }

    private void UpdateBadge() {
      _countLabel.text = _currentPowerUp.RemainingUsages.ToString();
    }

    /// <summary>
    /// This runs right after a consume, so a count below 1 means the last usage was just spent.
    /// Passing that on keeps a tooltip close from re-enabling an empty button.
    /// </summary>
    private void IndicatePending() {
      var toolTipMsg = _powerUp.ToolTipInfo;
      if (_currentPowerUp.RemainingUsages < 1) {
        ShowToolTip(toolTipMsg, 4f, true);
      }
      else {
        ShowToolTip(toolTipMsg, 4f);
      }

      // Looping -1 times with Yoyo keeps the wobble going until Active or UpdatePowerUpButton
      // kills the image tweens.
      _image.transform.DOPunchRotation(new Vector3(0, 0, 10), 1f, 4, 0.9f).SetLoops(-1, LoopType.Yoyo);
      UpdateBadge();
    }

    private void ResetTimeIndicator() {
      _timeLeftAnimation?.Kill();
      _timeLeftCircle.SetAlpha(0f);
      _timeLeftCircle.fillAmount = 100f;
    }

    private void OnDestroy() {
      _timeLeftCircle.DOKill();
      transform.DOKill();
      _image.transform.DOKill();
      _gameManager.StageCompleted -= StageCompleted;
      _gameManager.ObjectiveCompleted -= ObjectiveCompleted;
      _gameManager.GameOver -= GameOver;
      _gameManager.Paused -= Paused;
      _gameManager.UnPaused -= Unpaused;
    }

    /// <summary>
    /// On Active, the circle fades in and drains linearly to empty over the remaining time. On
    /// Completed, it resets, and the button becomes not-owned if no usages are left, otherwise it
    /// is re-enabled. Wasted only resets the circle.
    /// </summary>
    private void StateChanged(PowerUpState newState, PowerUpState oldState) {
      switch (newState){
        case PowerUpState.Active: {
          // Passing true keeps an emptied button disabled while its effect runs.
          HideToolTip(true);
          _image.transform.DOKill();
          _image.transform.localRotation = Quaternion.identity;
          _timeLeftCircle.DOFade(1f, 0.5f);
          _timeLeftAnimation =
              _timeLeftCircle.DOFillAmount(0f, _currentInGamePowerUp.RemainingTime).SetEase(Ease.Linear);
          break;
        }
        case PowerUpState.Completed:
          ResetTimeIndicator();
          if (_currentPowerUp.RemainingUsages < 1) {
            SetupNotOwnedPowerUp(_powerUp, _gameManager);
          }
          else {
            _button.interactable = true;
          }
          break;
        case PowerUpState.Wasted:
          ResetTimeIndicator();
          break;
        default: throw new ArgumentOutOfRangeException(nameof(newState), newState, null);
        case PowerUpState.Pending:
          break;
      }
    }
}
}
