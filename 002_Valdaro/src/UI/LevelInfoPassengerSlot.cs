/*
 * Runs a slot-machine style reveal for one requirement. Spin fills the count label and sprites
 * from the requirement, then builds a sequence that scrolls the blurred strip down, once per index
 * step, while fading in the blurred group. When the scroll ends, a second sequence snaps the strip
 * back, punches and fades the blurred image, fades in the final image and plays sounds, while the
 * main sequence goes on to pop the count label. Only the slot whose index equals count stops the
 * reel audio and reports completion.
 */
using DG.Tweening;
using Fox;
using Fox.Extensions;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using UnityEngine;

namespace Valdaro.UI {
	public class LevelInfoPassengerSlot : NorreVio {
		[SerializeField] private UnityEngine.UI.Image _finalImage = null;
		[SerializeField] private UnityEngine.UI.Image _finalBlurredImageTop = null;
		[SerializeField] private UnityEngine.UI.Image _finalBlurredImageBottom = null;
		[SerializeField] private RectTransform _blurredRect = null;
		[SerializeField] private UnityEngine.UI.Image _edgeSoftner = null;
		[SerializeField] private TMPro.TextMeshProUGUI _countLabel = null;
		[SerializeField] private CanvasGroup _blurredCanvas = null;

		private Sequence _slotAnimation;

		public void Spin(int index, int count, IRequirementItem requirement, ISoundManager soundManager,
			AudioSource reel, UnityEngine.Events.UnityAction spinCompleted) {
			// True only for the slot whose index equals count, e.g. index 3 with count 3; every
			// other slot leaves the reel playing and never calls spinCompleted.
			var isLast = index == count;
			_countLabel.text = requirement.Count.ToString();

			_finalBlurredImageTop.sprite = requirement.Profile.BlurredSprite;
			_finalBlurredImageBottom.sprite = requirement.Profile.BlurredSprite;
			_finalImage.sprite = requirement.Profile.NormalSprite;

			_slotAnimation = DOTween.Sequence();
			// SetLoops(index) makes later slots scroll longer: index 1 runs one 0.65 s pass, index
			// 3 runs three passes, about 1.95 s, each pass restarting from the strip's start
			// position.
			_slotAnimation.Append(_blurredRect.transform
				.DOLocalMoveY(-480, 0.65f).SetEase(Ease.Linear)
				.SetLoops(index).OnComplete(
					() => {
						// These steps are added from inside the spin tween's completion, so they
						// go into a separate sequence that starts when the spin ends rather than
						// at build time.
						var revealAnimation = DOTween.Sequence();
						// A zero-duration move snaps the strip to y 450 as soon as the reveal
						// begins.
						revealAnimation
							.Join(_blurredRect.transform.DOLocalMoveY(450, 0)
								.SetEase(Ease.OutQuad).SetLoops(1));
						// The chained SetEase and SetDelay return revealAnimation, so they set the
						// ease and a 0.2 s start delay on that whole sequence rather than on the
						// punch tween.
						revealAnimation.Append(_finalBlurredImageBottom.transform
								.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.2f, 1, 0))
							.SetEase(Ease.OutQuad)
							.SetDelay(0.2f);
						revealAnimation.Join(_finalBlurredImageBottom.DOFade(0, 0.2f));
						revealAnimation.Join(_finalBlurredImageBottom.transform
								.DOPunchRotation(new Vector3(0, 0, 5f), 0.2f, 1, 0))
							.SetEase(Ease.OutQuad)
							.SetDelay(0.2f);
						revealAnimation
							.Join(_finalBlurredImageBottom.transform
								.DOPunchPosition(new Vector3(0, -100f, 0), 0.2f, 5, 1))
							.SetEase(Ease.OutQuad);
						revealAnimation.Join(_finalImage.DOFade(1, 0.2f));
						revealAnimation.Join(_edgeSoftner.DOFade(0, 0.2f));
						// Trimming the trailing "1" and appending index picks a per-slot clip,
						// e.g. index 2 plays "ObjectivePopUpValdaroAppear2".
						soundManager.PlayClip("ObjectivePopUpValdaroAppear1".TrimEnd('1') + index);
						// Replacing "Blue" with the profile Id picks a bounce clip per profile.
						soundManager.PlayClip("PokerReelBounceBlue".Replace("Blue", requirement.Profile.Id));
						if (isLast && reel != null) {
							reel.Stop();
						}
					}));
			// Join runs this fade alongside the scroll instead of after it.
			_slotAnimation.Join(_blurredCanvas.DOFade(1, 0.25f));
			// Append waits for the scroll to end, so this label pop starts at roughly the same
			// time as the reveal sequence built in the callback.
			_slotAnimation.Append(
				_countLabel.transform.DOScale(1, 0.3f).SetDelay(0.1f).SetEase(Ease.OutBounce));
			// Append returns _slotAnimation, so this SetEase and OnComplete act on the whole
			// sequence; the callback fires once the label punch ends.
			_slotAnimation
				.Append(_countLabel.transform
					.DOPunchRotation(new Vector3(0, 0, 10), 0.3f, 1, 0))
				.SetEase(Ease.OutQuad)
				.OnComplete(() => {
					if (isLast) {
						spinCompleted.SafeInvoke();
					}
				});
		}

		/// <summary>
		/// Killing without completing skips OnComplete callbacks, so a slot disabled mid-spin never
		/// builds its reveal and never calls spinCompleted.
		/// </summary>
		public void OnDisable() {
			_slotAnimation.Kill();
		}
	}
}
