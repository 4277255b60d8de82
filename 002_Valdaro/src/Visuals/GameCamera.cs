/*
 * Drives the gameplay camera. Awake measures the visible world area with raycasts and lifts the
 * camera rig so the bottom of the view sits at world Y 0. It then scales the orthographic size by
 * how far the screen's height/width ratio is from a 16:9 phone or 4:3 tablet reference, and
 * subscribes to game, tutorial and stage-visual events. Each loaded objective sets a target size
 * and height, which a transition tween reaches and per-frame SessionUpdate then tracks from lift
 * height and speed. After a stage completes, the outro follows the lift upward and zooms as it
 * climbs. A separate intro camera has its projection matrix blended by a coroutine until it is
 * destroyed.
 */
using System;
using System.Collections;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Fox;
using Fox.Extensions;
using Fox.UI;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using Valdaro.UI;
using UnityEngine;

namespace Valdaro.Visuals
{
    public class GameCamera : NorreVio, IGameCamera
    {
        /// <summary>
        /// Main camera: tweens move its own transform, while the per-frame follow and the level-1
        /// snap move this component's transform.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private Camera _camera;

        /// <summary>
        /// Zoom multiplier used when the lift's absolute speed is at the top of the 0 to 0.8 range
        /// passed to RemapValue.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private float _defaultZoomFactor = 1f;

        /// <summary>
        /// Zoom multiplier used when the lift is standing still; SetTargetSize also applies it to
        /// the objective start size when the objective uses camera zoom.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private float _closeUpZoomFactor = 0.8f;

        /// <summary>
        /// Scales deltaTime into the per-frame lerp fraction: at 60 fps, 0.0167 × 5 ≈ 0.083, and
        /// SmoothStep turns that into about 0.02, so the camera closes roughly 2% of the gap each
        /// frame. The outro changes it, and StageLoaded restores it.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private float _cameraZoomSpeed = 5f;

        /// <summary>
        /// Base target height above the lift; Awake adds the aspect-driven shift before any
        /// objective reads it.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private float _verticalOffsetFromLift = 5.65f;

        [UsedImplicitly]
        [SerializeField]
        private float _defaultWidth = 4.865747f;

        /// <summary>
        /// World Y shift per unit that the aspect ratio adjustment differs from 1.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private float _referenceYMovement = 1f;

        /// <summary>
        /// Field of view, near and far planes are used only to build the intro camera's target
        /// projection matrix.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private float _fov = 60f;

        [UsedImplicitly]
        [SerializeField]
        private float _near = 0.3f;

        [UsedImplicitly]
        [SerializeField]
        private float _far = 1000f;

        /// <summary>
        /// Honoured only in the editor, where it stops tablet detection from applying.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private bool _forcePhoneScreen;

        [UsedImplicitly]
        [SerializeField]
        private Animator _animator;

        /// <summary>
        /// Its parent object is destroyed when the intro ends, so every later use must survive a
        /// destroyed camera.
        /// </summary>
        [UsedImplicitly]
        [SerializeField]
        private Camera _introCamera;

        [UsedImplicitly]
        [SerializeField]
        private SpriteRenderer _introPlane;
        
        [UsedImplicitly]
        [SerializeField]
        private CameraShake _cameraShake;

        /// <summary>
        /// Floor count at which the floor factor is 1; an 8-floor objective doubles the target size
        /// and height.
        /// </summary>
        private const int DefaultFloorCount = 4;
        /// <summary>
        /// Reference height/width ratios: 16:9 for phones and 4:3 for tablets.
        /// </summary>
        private const float DefaultRatioPhone = 1.7777778f;
        private const float DefaultRatioTablet = 1.3333334f;

        /// <summary>
        /// Lift Y recorded when the gift area is reached; outro zoom is measured from here.
        /// </summary>
        private float _liftVal;
        private float _currentZoomFactor;
        private IGameManager _gameManager;
        private ITutorialManager _tutorialManager;
        /// <summary>
        /// View rectangle from CalcViewBounds, recomputed after the rig is shifted.
        /// </summary>
        private Rect _defaultBounds;
        /// <summary>
        /// Scene ortho size before the aspect adjustment; every target size starts from it.
        /// </summary>
        private float _cameraOriginalSize;
        private Vector3 _startPosition;
        /// <summary>
        /// Target ortho size and local Y produced by SetTargetSize and consumed by transitions and
        /// the per-frame follow.
        /// </summary>
        private float _targetOrthoSize;
        private float _targetY;
        /// <summary>
        /// Lift Y remapped from 0..10 onto 0..1, added to the target height while following.
        /// </summary>
        private float _liftPos;
        /// <summary>
        /// Amount the rig was raised in Awake so the view's bottom edge lands at Y 0.
        /// </summary>
        private float _adjustmentOffset;

        /// <summary>
        /// Set while a transition tween runs; the per-frame follow stands down so it does not fight
        /// the tween.
        /// </summary>
        private bool _animatingCamera;
        private bool _outroGiftCollected;
        private float _objectiveStartSize;
        private bool _animatingToOutroCamera;

        /// <summary>
        /// 1.3333333 on tablets and 1 otherwise.
        /// </summary>
        private float _screenMultiplier;
        private bool _giftAreaReached;
        /// <summary>
        /// Ortho size captured with _liftVal; the start point of the outro zoom.
        /// </summary>
        private float _camVal;
        private float _camDefaultZoomSpeed;
        /// <summary>
        /// Screen height/width divided by the reference ratio; for example 2340/1080 ≈ 2.167 over
        /// 1.778 gives about 1.22, which enlarges the ortho size by 22% so the visible width stays
        /// that of the reference.
        /// </summary>
        private float _ratioAdjustment;
        private float _widthHeightAspect;
        /// <summary>
        /// Absolute world X of the screen's bottom-left corner, refreshed whenever the zoom changes
        /// noticeably.
        /// </summary>
        private float _outsideViewDistance;
        /// <summary>
        /// Ortho size at the last refresh of the off-screen distance, used to throttle that
        /// refresh.
        /// </summary>
        private float _lastOrthoSize;
        /// <summary>
        /// Aspect-adjusted scene size, restored by SetCameraToLiftSelectorValues.
        /// </summary>
        private float _cameraDefaultOrtoSize;
        /// <summary>
        /// x holds the ortho size and y the camera's local Y at game over; SessionRevived restores
        /// both.
        /// </summary>
        private Vector2 GameOverSizeAndPos;
        private ValdaroScreenManager _screenManager;

        public float DefaultWidth => _defaultWidth;

        public Rect DefaultBounds => _defaultBounds;

        public float AdjustmentOffset => _adjustmentOffset;

        public Camera Camera => _camera;

        public float ScreenMultiplier => _screenMultiplier;

        public float OutsideViewDistance => _outsideViewDistance;

        private void Awake()
        {
            // The phone override works only inside the editor, never in a build.
            var forceMobileScreen = Application.isEditor && _forcePhoneScreen;
            var isTablet = FoxUtilities.IsTabletScreen() && !forceMobileScreen;
            _startPosition = _camera.transform.localPosition;

            _cameraOriginalSize = _camera.orthographicSize;
            // First measurement only provides yMin for the rig offset.
            _defaultBounds = CalcViewBounds();
            _screenMultiplier = isTablet ? 1.3333333f : 1f;

            _camDefaultZoomSpeed = _cameraZoomSpeed;

            // A view bottom at -3, for example, gives an offset of 3, so raising the parent by 3
            // puts the bottom edge at world Y 0.
            _adjustmentOffset = -_defaultBounds.yMin;
            transform.parent.Translate(0f, _adjustmentOffset, 0f);

            // Refresh since we changed the position
            _defaultBounds = CalcViewBounds();

            _gameManager = this.GetGameManager();
            _screenManager = this.GetScreenManager();
            _tutorialManager = this.GetTutorialManager();

            _tutorialManager.TutorialStarted += TutorialStarted;
            _tutorialManager.DisableIntroCam += DisableIntroCam;

            _gameManager.SessionUpdate += SessionUpdate;
            // Objective completion is routed to the ObjectiveCompletedData overload, which shakes
            // unless the objective was skipped.
            _gameManager.ObjectiveCompleted += ObjectiveLoaded;
            _gameManager.PassengerDied += p => _cameraShake.Shake(0f);
            _gameManager.ObjectiveLoaded += ObjectiveLoaded;
            _gameManager.SessionRevived += SessionRevived;
            _gameManager.StageLoaded += StageLoaded;
            _gameManager.StageCompleted += StageCompleted;
            _gameManager.StageOutroCompleted += StageOutroCompleted;
            // On game over, record the current size and height for a possible revive before
            // tweening back to the lift-selector view over 0.5 s after a 1 s delay.
            _gameManager.GameOver += obj =>
            {
                _cameraShake.Shake(1.15f);
                GameOverSizeAndPos = new Vector2(_camera.orthographicSize, _camera.transform.localPosition.y);
                SetCameraToLiftSelectorValues(0.5f, 1f);
            };
            // Objective transitions in the stage visuals drive the camera tween with the same
            // delay and duration.
            this.GetStageVisualsHandler().ObjectiveTransitionStarted += TransitionStarted;

            // Check if we are in widescreen that the screen matches the reference, Default reference is 16:9
            var currentAspect = (float)Screen.height / Screen.width;
            var referenceAspect = isTablet ? DefaultRatioTablet : DefaultRatioPhone;
            // Greater than 1 on screens taller than the reference and less than 1 on wider ones.
            _ratioAdjustment = currentAspect / referenceAspect;

            _cameraOriginalSize = _camera.orthographicSize; // the one originally on the scene
            // The size is scaled in place, so everything derived from _cameraOriginalSize must
            // multiply by _ratioAdjustment again.
            _camera.orthographicSize *= _ratioAdjustment;
            _cameraDefaultOrtoSize = _camera.orthographicSize;
            _widthHeightAspect = (float)Screen.width / Screen.height;

            // With an adjustment of 1.22 and a reference movement of 1, the target height rises by
            // 0.22.
            var targetYPosition = (_ratioAdjustment - 1f) * _referenceYMovement;
            _verticalOffsetFromLift += targetYPosition;
            UpdateOffScreenDistance();
            // Tutorial intro: after 1 s, the intro camera rig glides to the same vertical shift
            // over 3 s while the cover sprite fades out.
            if (!_gameManager.UserStats.HasCompletedTutorial)
            {
                _introCamera.transform.parent.DOLocalMoveY(targetYPosition, 3f).SetDelay(1f).SetEase(Ease.InOutSine);
                DG.Tweening.DOTweenModuleSprite.DOFade(_introPlane, 0f, 1f).SetDelay(0.6f);
            }
        }

        private void ObjectiveLoaded(ObjectiveCompletedData objectiveCompletedData)
        {
            if (!objectiveCompletedData.WasSkipped)
            {
                _cameraShake.Shake(0.95f);
            }
        }

        /// <summary>
        /// Runs after Awake's subscriptions; returning players skip the intro camera immediately.
        /// </summary>
        private void Start()
        {
            if (_gameManager.UserStats.HasCompletedTutorial)
            {
                DisableIntroCam();
            }
        }

        /// <summary>
        /// Waits 4.6 s before blending the intro camera's projection and showing the UI canvas.
        /// </summary>
        private void TutorialStarted()
        {
            this.Delay(4.6f, ()=>
            {
                SwitchCameraMode(true);
                _screenManager.Canvas.enabled = true;
            });
        }

        /// <summary>
        /// Destroys the whole intro rig and hands rendering and UI over to the main camera.
        /// </summary>
        private void DisableIntroCam()
        {
            Destroy(_introCamera.transform.parent.gameObject);
            _camera.enabled = true;
            _screenManager.Canvas.enabled = true;
        }

        private void UpdateOffScreenDistance()
        {
            // Vector3.zero is the bottom-left screen pixel, so this is the distance from world X 0
            // to the left screen edge.
            _outsideViewDistance = Mathf.Abs(_camera.ScreenToWorldPoint(Vector3.zero).x);
        }

        private void StageOutroCompleted(StageOutroCompletedData obj)
        {
            
        }

        /// <summary>
        /// Stage completion shakes, hooks the gift's events for the outro, and slows zooming.
        /// </summary>
        private void StageCompleted(StageCompletedData obj)
        {
            _cameraShake.Shake(0.95f);
            obj.Gift.Collected += GiftCollected;
            obj.Gift.GiftAreaReached += GiftAreaReached;
            AnimateOutroCamera();
        }

        /// <summary>
        /// Snapshots lift height and current size, then retargets to the stage's first objective;
        /// HandleOutroCamera zooms from the snapshot by lift travel.
        /// </summary>
        private void GiftAreaReached(GiftItem obj)
        {
            _giftAreaReached = true;
            _liftVal = _gameManager.StageSession.Lift.YPosition;
            _camVal = _camera.orthographicSize;
            SetTargetSize(_gameManager.StageSession.Stage.Objectives[0]);
        }

        /// <summary>
        /// Resets outro state and the zoom speed changed by AnimateOutroCamera.
        /// </summary>
        private void StageLoaded(StageLoadedData obj)
        {
            _outroGiftCollected = false;
            _giftAreaReached = false;
            _cameraZoomSpeed = _camDefaultZoomSpeed;
        }

        /// <summary>
        /// For level 1 the camera jumps straight to the start size and height without a tween.
        /// </summary>
        private void ObjectiveLoaded(ObjectiveLoadedData data)
        {
            SetTargetSize(data.Objective);
            if (data.Objective.LevelNumber == 1)
            {
                _camera.orthographicSize = _objectiveStartSize * _ratioAdjustment;
                transform.localPosition = new Vector3(transform.localPosition.x, _targetY, transform.localPosition.z);
            }
        }

        /// <summary>
        /// Example with original size 5, 8 floors and no offsets: floor factor 2, target size 10 ×
        /// ratio, target Y twice the lift offset. A size offset of 1 instead gives 6 × ratio, with
        /// no floor scaling.
        /// </summary>
        private void SetTargetSize(Objective objective)
        {
            // The start size adds CameraSizeOffset without checking HasCameraSizeOffset.
            _objectiveStartSize = _cameraOriginalSize + objective.CameraSizeOffset;
            if (objective.UseCameraZoom)
            {
                _objectiveStartSize *= _closeUpZoomFactor;
            }

            // The cast makes the division floating point, so 6 floors give 1.5 rather than 1.
            var floorFactor = objective.NumberOfFloors / (float)DefaultFloorCount;
            _targetOrthoSize = _cameraOriginalSize;
            if (objective.HasCameraSizeOffset)
            {
                _targetOrthoSize += objective.CameraSizeOffset;
            } else // no offset, do normal calcs
            {
                _targetOrthoSize *= floorFactor;
            }

            _targetOrthoSize *= _ratioAdjustment;

            _targetY = _verticalOffsetFromLift;
            if (objective.HasCameraOffset)
            {
                _targetY += objective.CameraOffset;
            }
            else
            {
                _targetY *= floorFactor;
            }

            UpdateOffScreenDistance();
        }

        /// <summary>
        /// Collecting the gift ends the outro's lift following and pans the camera to the gift's
        /// end point in world space over 2 s.
        /// </summary>
        private void GiftCollected(GiftItem obj)
        {
            _outroGiftCollected = true;
            _camera.transform.DOMoveY(obj.CameraEndPosition.position.y, 2f).SetEase(Ease.OutSine);
        }

        private void TransitionStarted(Tweener tween, TweenSetup ts)
        {
            AnimateCamera(ts.Delay, ts.Duration);
        }

        private void SessionRevived(IStageSession obj)
        {
            // Restores the size and height saved at game over instantly; the zero-duration tween
            // snaps the height.
            _camera.orthographicSize = GameOverSizeAndPos.x;
            _camera.transform.DOLocalMoveY(GameOverSizeAndPos.y, 0f);
        }

        /// <summary>
        /// Public reset to the aspect-adjusted scene size and start height; the default zero
        /// duration snaps.
        /// </summary>
        public void SetCameraToLiftSelectorValues(float duration = 0f, float delay =0f)
        {
            _camera.DOOrthoSize(_cameraDefaultOrtoSize, duration).SetDelay(delay);
            _camera.transform.DOLocalMoveY(_startPosition.y, duration).SetDelay(delay);
        }

        private void AnimateCamera(float delay, float duration)
        {
            _animatingCamera = true;
            // Kills running tweens whose target is the camera component, such as an earlier size
            // tween, without completing them.
            _camera.DOKill(false);
            _camera
                .DOOrthoSize(_targetOrthoSize, duration)
                .SetDelay(delay)
                .SetEase(Ease.InOutSine);

            _camera
                .transform
                .DOLocalMove(new Vector3(transform.localPosition.x, _targetY, transform.localPosition.z), duration)
                .SetDelay(delay)
                .SetEase(Ease.InOutSine)
                .OnComplete(() =>
                {
                    // The follow resumes and the off-screen distance is refreshed only after the
                    // move finishes.
                    _animatingCamera = false;
                    UpdateOffScreenDistance();
                });
        }

        private void SessionUpdate(IStageSession session, float deltaTime)
        {
            // Any state other than Running or Completed leaves the camera untouched.
            switch (session.State)
            {
                case SessionState.Running:
                    HandleGameCamera(session, deltaTime);
                    break;
                case SessionState.Completed:
                    HandleOutroCamera(session, deltaTime);
                    break;
            }
        }

        private void HandleGameCamera(IStageSession session, float deltaTime)
        {
            if (session.Lift == null)
                return;

            _liftPos = FoxUtilities.RemapValue(session.Lift.YPosition, 0f, 10f, 0f,1f);

            // The zoom factor is updated even when the checks below return early, so the outro
            // reads the latest value.
            _currentZoomFactor = FoxUtilities.RemapValue(Mathf.Abs(session.Lift.Speed), 0f, 0.8f, _closeUpZoomFactor, _defaultZoomFactor);

            if (!session.CurrentObjective.Objective.UseCameraZoom)
                return;

            if (_animatingCamera)
                return;

            // Height follows the lift gradually, about 2% of the gap per frame at default speed
            // and 60 fps.
            transform.localPosition = Vector3.Lerp(transform.localPosition, new Vector3(transform.localPosition.x, _liftPos + _targetY, transform.localPosition.z), Mathf.SmoothStep(0, 1, (deltaTime * _cameraZoomSpeed)));

            var finalSize = _targetOrthoSize * _currentZoomFactor;
            _camera.orthographicSize = Mathf.Lerp(_camera.orthographicSize, finalSize, Mathf.SmoothStep(0, 1, deltaTime * _cameraZoomSpeed));
            // Refreshing only after a 0.1 change in size avoids a ScreenToWorldPoint call every
            // frame.
            if (Math.Abs(_camera.orthographicSize - _lastOrthoSize) > 0.1f)
            {
                UpdateOffScreenDistance();
                _lastOrthoSize = _camera.orthographicSize;
            }
            
        }

        /// <summary>
        /// Outro: the camera only rises, never drops, to 4 units above the lift visual until the
        /// gift is collected, zooming normally until the gift area is reached.
        /// </summary>
        private void HandleOutroCamera(IStageSession session, float deltaTime)
        {
            var liftPos = session.Lift;
            if (liftPos != null && !_outroGiftCollected)
            {
                var desiredPosY = liftPos.Visual.Transform.localPosition.y + 4f;
                var endPos = transform.localPosition.ReplaceY(desiredPosY);
                if (transform.localPosition.y < desiredPosY)
                {
                    transform.localPosition = Vector3.Lerp(transform.localPosition, endPos, Mathf.SmoothStep(0, 1, (deltaTime * _cameraZoomSpeed)));
                }

                if (!_giftAreaReached)
                {
                    var finalSize = _targetOrthoSize * _currentZoomFactor;
                    _camera.orthographicSize = Mathf.Lerp(_camera.orthographicSize, finalSize, Mathf.SmoothStep(0, 1, (deltaTime * _cameraZoomSpeed)));
                }
            }

            if (_giftAreaReached && liftPos != null)
            {
                // After the gift area, zoom tracks lift travel: 0 to 5 units above the snapshot
                // maps onto 0 to 1 between the snapshot size and the new target.
                var lerp = FoxUtilities.RemapValue(liftPos.YPosition - _liftVal, 0, 5f, 0, 1f);
                _camera.orthographicSize = Mathf.Lerp(_camVal, _targetOrthoSize, lerp);
            }
        }

        private void AnimateOutroCamera()
        {
            // With a speed of 5, this drops it to about 1.67, then eases it to 8.33 over 2 s; the
            // end value is five times the already-divided speed.
            _cameraZoomSpeed /= 3f;
            DOTween.To(() => _cameraZoomSpeed, x => { _cameraZoomSpeed = x; }, _cameraZoomSpeed * 5f, 2f).SetEase(Ease.InSine);
        }

        #region Beauty Shot               
        /// <summary>
        /// Blends all 16 entries independently.
        /// </summary>
        private Matrix4x4 MatrixLerp(Matrix4x4 from, Matrix4x4 to, float time)
        {
            var ret = new Matrix4x4();
            for (var i = 0; i < 16; ++i)
                ret[i] = Mathf.Lerp(from[i], to[i], time);
            return ret;
        }

        /// <summary>
        /// The exponent shapes progress: with ease 8 and reverse, a quarter of the duration gives 1
        /// − 0.75^8 ≈ 0.90. The loop also stops if the camera is destroyed, and the final
        /// assignment guarantees the exact destination.
        /// </summary>
        private IEnumerator LerpFromTo(Camera cam, Matrix4x4 src, Matrix4x4 dest, float duration, float ease, bool reverse)
        {
            var startTime = Time.time;
            while (cam != null && Time.time - startTime < duration)
            {
                float t;
                if (reverse)
                {
                    t = 1f - Mathf.Pow(1f - (Time.time - startTime) / duration, ease);
                }
                else
                {
                    t = Mathf.Pow((Time.time - startTime) / duration, ease);
                }
                cam.projectionMatrix = MatrixLerp(src, dest, t);
                yield return 1;
            }

            if (cam != null)
            {
                cam.projectionMatrix = dest;
            }
        }

        private void BlendToMatrix(Camera cam, Matrix4x4 targetMatrix, float duration, float ease, bool reverse)
        {
            // Stops every coroutine on this component so two blends never write the matrix at
            // once.
            StopAllCoroutines();

            if (cam == null)
                return;

            // The blend starts from the camera's current matrix, so an interrupted blend continues
            // from where it stopped.
            StartCoroutine(LerpFromTo(cam, cam.projectionMatrix, targetMatrix, duration, ease, reverse));
        }

        private void SwitchCameraMode(bool perspective)
        {
            var orthoSize = _camera.orthographicSize;
            // true builds an orthographic matrix matching the main camera's size and screen
            // aspect; false builds a perspective one from _fov.
            var targetProjection = perspective
                ? Matrix4x4.Ortho((-orthoSize * _widthHeightAspect), orthoSize * _widthHeightAspect, -orthoSize, orthoSize, _near, _far)
                : Matrix4x4.Perspective(_fov, _widthHeightAspect, _near, _far);
            BlendToMatrix(_introCamera, targetProjection, 2, 8, true);
        }
        #endregion

        
        /// <summary>
        /// Casts rays forward from points one ortho size (plus offset) above and below the camera.
        /// Their hit distances give the depths at which the bottom-left and top-right viewport
        /// corners are converted to world space.
        /// </summary>
        public Rect CalcViewBounds(float orthoSizeOffset = 0f)
        {
            var originalSize = _cameraOriginalSize + orthoSizeOffset;
            var cameraTransform = _camera.transform;
            var position = _camera.transform.position;
            var topRay = new Ray(position + cameraTransform.up * originalSize, cameraTransform.forward);
            var bottomRay = new Ray(position + cameraTransform.up * -originalSize, cameraTransform.forward);

            Physics.Raycast(topRay, out var topIntersection);
            Physics.Raycast(bottomRay, out var bottomIntersection);

            var min = _camera.ViewportToWorldPoint(new Vector3(0f, 0f, bottomIntersection.distance));
            var max = _camera.ViewportToWorldPoint(new Vector3(1f, 1f, topIntersection.distance));

            return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
        }
    }
}
