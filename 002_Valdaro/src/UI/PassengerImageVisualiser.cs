/*
 * Fills one passenger card on an unlock screen each time it is enabled. The portrait, the name and
 * the tap target appear only when the player owns a passenger with this card's colour id. A card
 * whose colour was unlocked in the previous stage also gets a glow, a delayed fade-in, a looping
 * pulse and particles, and the first card also plays a sound. All state is read from the game
 * manager at enable time.
 */
using DG.Tweening;
using Fox;
using Valdaro.Core;
using Valdaro.Services;
using System.Linq;
using I2.Loc;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.UI
{
    public class PassengerImageVisualiser : NorreVio
    {
        [SerializeField] [PassengerVisualVariationId]
        private string _unlockVariationId;

        [SerializeField] [PassengerColorId]
        private string _unlockColorId;

        [UsedImplicitly, SerializeField] 
        private Image _passenger;

        [UsedImplicitly, SerializeField] 
        private Image _glow;

        [UsedImplicitly, SerializeField] 
        private TextMeshProUGUI _nameLabel;
        
        [UsedImplicitly, SerializeField] 
        private TextMeshProUGUI _nameBackLabel;

        [UsedImplicitly, SerializeField] 
        private Color _nameBorderColor;

        [UsedImplicitly, SerializeField]
        private int _index;
        
        private void OnEnable()
        {
            IGameManager gameManager = this.GetGameManager();
            var unlockedPassengers = gameManager.UserStats.UnlockedPassengerTypes;
            var newPassengers = gameManager.Session.PreviousStage.UnlockedPassengers;
            
            _nameBackLabel.color = _nameBorderColor;

            // The ?. with == true turns a null unlock list into false, so a missing list hides the
            // portrait instead of throwing.
            _passenger.enabled = unlockedPassengers?.Any(variation => variation.ColorId == _unlockColorId) == true;
            
            string passengerName = "?";
            if (_passenger.enabled)
            {
                // The localization key is built from the colour id, so colour id Red gives
                // Misc/NameRed. Locked cards keep "?" on both labels.
                passengerName = LocalizationManager.GetTranslation("Misc/Name" + _unlockColorId);
            }
            _nameBackLabel.text = passengerName;
            _nameLabel.text =  passengerName;
            
            var isNewPassenger = newPassengers?.Any(p => p.ColorId == _unlockColorId) == true;
            _glow.enabled = isNewPassenger;
            if (isNewPassenger)
            {
                // Waits 1.2s, then fades the portrait in from transparent over 0.33s. After that
                // the glow fades in while it pulses from 0.75 scale in a yoyo for 200 loops.
                DOTween.Sequence()
                       .AppendInterval(1.2f + _index * 0f)
                       .Append(DOTweenModuleUI.DOFade(_passenger, 0f, 0.33f).From())
                       .Append(DOTweenModuleUI.DOFade(_glow, 0f, 0.33f).From())
                       .Join(_glow.transform.DOScale(0.75f, 0.75f).SetEase(Ease.InOutSine).From().SetLoops(200, LoopType.Yoyo));
                Delay(1.2f + _index * 0f, () =>
                {
                    // Only the card at index 0 plays the sound, so several new cards revealed
                    // together play it once.
                    if (_index == 0)
                    {
                        this.GetSoundManager().PlayClip("PassengerUnlockCharacterAppear");
                    }
                    
                    var fireworkParticles = GetComponentInChildren<ParticleSystem>();
                    if (fireworkParticles != null)
                    {
                        fireworkParticles.Play();
                    }
                });
            }

            var button = GetComponent<Button>();
            if (button == null)
            {
                return;
            }
            
            // Locked cards keep the button disabled, so only unlocked passengers open their bio
            // popup.
            button.enabled = _passenger.enabled;
            button.SafeAddListenerWithTap(delegate {
                var screenManager = this.GetScreenManager();
                screenManager.ShowPopup<BioPopup>().Init(_unlockColorId, true);
            });
        }
    }
}
