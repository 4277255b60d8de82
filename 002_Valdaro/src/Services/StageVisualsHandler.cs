/*
 * Keeps the stage's background visuals, menu backdrop, end piece and top-floor marker in step with
 * the game manager, whose events it subscribes to in Start. Backgrounds are stacked upward from
 * the camera offset under a visuals root. In play mode they come from the object pool, otherwise
 * they are instantiated directly, and they are kept when the same stage is built again. An
 * objective change runs as a coroutine: objectives, the lift visual and the visuals root are
 * gathered under an animation root, and one tween slides that root down by the finished
 * objective's height. After the tween, objectives go back to the level parent and the lift moves
 * into place, and IsInTransition is true only for this scrolled part of the change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using Fox.UI;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.UI;
using Valdaro.Visuals;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;

namespace Valdaro.Services
{
    public class StageVisualsHandler : Singleton<StageVisualsHandler>, IStageVisualsHandler
    {
        /// <summary>
        /// Objective root objects are returned here at the end of each transition; Start shifts it
        /// once by the camera's adjustment offset.
        /// </summary>
        [UsedImplicitly, SerializeField] Transform _levelParent;
        /// <summary>
        /// Parent of the menu object, the backgrounds and the end section; it is detached and
        /// re-attached under the animation root during a transition and zeroed on stage load and
        /// session teardown.
        /// </summary>
        [SerializeField] Transform _stageVisualsRoot;
        /// <summary>
        /// The one transform that is tweened during an objective change; everything that must
        /// scroll together is parented under it for the duration.
        /// </summary>
        [SerializeField] Transform _animationRoot;
        /// <summary>
        /// While inactive it is parked under this object's parent; while shown it is a child of the
        /// platform at the player's highest floor, so it moves with that platform.
        /// </summary>
        [UsedImplicitly, SerializeField] GameObject _topFloorIndicator;
        [UsedImplicitly, SerializeField] ParticleSystem _topFloorFX;

        [SerializeField]
        LogHelper _logger = LogHelper.CreateDefaults("StageVisuals");

        [UsedImplicitly, SerializeField] TweenSetup _objectiveChangeTween;
        [UsedImplicitly, SerializeField] TweenSetup _objectiveChangeLiftTween;
        [UsedImplicitly, SerializeField] TweenSetup _indicatorTween;
        [Core.StageId, UsedImplicitly, SerializeField] string _editorBuildStage;
        [HideInInspector, UsedImplicitly, SerializeField] Transform _editorBuiltStage;

        /// <summary>
        /// Backgrounds built for the last built stage, in stacking order from bottom to top;
        /// emptied by ClearObjectsIfNeeded unless the stage background is being kept.
        /// </summary>
        readonly List<StageBackground> _backgrounds = new List<StageBackground>();
        /// <summary>
        /// Created with Instantiate rather than the pool, so clearing destroys it instead of
        /// returning it.
        /// </summary>
        GameObject _endSection;
        /// <summary>
        /// Non-null means the pooled menu backdrop is currently shown; StageLoaded builds one only
        /// when this is null.
        /// </summary>
        SimplePoolable _menuObject;

        IGameManager _gameManager;
        GameCamera _gameCamera;
        /// <summary>
        /// Captured once in Start from the camera's default bounds; its top edge decides which
        /// backgrounds are dropped when an end section is added.
        /// </summary>
        Rect _viewBounds;
        IObjectPoolHandler _poolHandler;

        public bool IsInTransition { get; private set; }

        public Transform LevelParent
        {
            get => _levelParent;
        }

        /// <summary>
        /// Resolved on first use and cached afterwards.
        /// </summary>
        IObjectPoolHandler PoolHandler => _poolHandler ??= this.GetPoolHandler();

        /// <summary>
        /// Compared with the stage being built or reset to decide whether the existing backgrounds
        /// can be reused.
        /// </summary>
        Stage LastBuiltStage => _gameManager.LastBuiltStage;

        /// <summary>
        /// Raised with the transition tweener and its setup right after the tween is created, so
        /// listeners can follow the same scroll.
        /// </summary>
        public event Action<Tweener, TweenSetup> ObjectiveTransitionStarted;

        /// <summary>
        /// Subscribes to game manager events, aligns the level parent with the camera offset, and
        /// hides the indicator. The menu backdrop is built here only after the tutorial is done;
        /// otherwise StageLoaded builds it once it finds no menu object.
        /// </summary>
        void Start()
        {
            _gameManager = this.GetGameManager();
            _gameManager.StageLoaded += StageLoaded;
            _gameManager.SessionDestroyed += SessionDestroyed;
            _gameManager.ObjectiveBuildStarted += BuildStageVisuals;
            _gameManager.ObjectiveLoaded += ObjectiveLoaded;
            _gameManager.ObjectiveStarted += ObjectiveStarted;
            _gameManager.NewHighestFloorAchieved += NewHighestFloorAchieved;
            _gameCamera = _gameManager.GameCamera;

            _viewBounds = _gameCamera.DefaultBounds;
            // Raises the level by the same adjustment offset at which menu and background pieces
            // are placed.
            _levelParent.Translate(0, _gameCamera.AdjustmentOffset, 0);

            if (_gameManager.UserStats.HasCompletedTutorial)
            {
                BuildStageMenuVisuals();
            }
            ResetIndicator();
        }

        void ObjectiveStarted(IObjectiveSession session)
        {
            // Punch-scales the marker with two vibrations over the indicator tween's duration,
            // then applies the rest of that tween setup.
            _topFloorIndicator.transform.DOPunchScale(new Vector3(.6f, .6f, .1f), _indicatorTween.Duration, 2)
                .ApplySettings(_indicatorTween);
        }

        void ObjectiveLoaded(ObjectiveLoadedData data)
        {
            // Picks the first platform of the current objective sitting on the player's highest
            // floor; this is null when that floor is not part of this objective.
            IPlatform platform =
                data.StageSession.CurrentObjective.Platforms.FirstOrDefault(p =>
                    p.FloorInTower == _gameManager.UserStats.HighestFloor);

            // Endless-mode stages never show the marker; they fall through to ResetIndicator like
            // a missing platform.
            if (platform != null && data.StageSession.Stage.IsEndlessModeStage == false)
            {
                _topFloorIndicator.transform.parent = platform.Transform;
                // X follows the camera's local x, y sits half a unit below the platform, and z is
                // 1; for a platform at y 12 the marker goes to y 11.5.
                Vector3 pos = new Vector3(_gameCamera.transform.localPosition.x, platform.Transform.position.y - .5f, 1);

                _topFloorIndicator.transform.position = pos;
                _topFloorIndicator.SetActive(true);
                return;
            }

            ResetIndicator();
        }

        /// <summary>
        /// Fades the marker's labels out over half a second, hides its line and plays the effect.
        /// After 1.1 seconds it parks the marker and restores labels and line at once.
        /// </summary>
        void NewHighestFloorAchieved()
        {
            TextMeshPro[] labels = _topFloorIndicator.GetComponentsInChildren<TextMeshPro>();
            LineRenderer line = _topFloorIndicator.GetComponentInChildren<LineRenderer>();

            // With true the labels fade to alpha 0 over 0.5 seconds and the line is hidden; with
            // false they snap back to alpha 1 with zero duration and the line is shown.
            Action<bool> tween = (fade) =>
            {
                foreach (TextMeshPro label in labels)
                {
                    label.DOFade(fade ? 0f : 1f, fade ? .5f : 0);
                }

                if (line != null)
                {
                    line.enabled = !fade;
                }
            };

            tween.Invoke(true);

            _topFloorFX.Play();
            Delay(1.1f, () =>
            {
                ResetIndicator();
                tween.Invoke(false);
            });
        }

        /// <summary>
        /// A newly loaded stage starts with the marker hidden and both roots back at zero, before
        /// any objective scroll.
        /// </summary>
        void StageLoaded(StageLoadedData data)
        {
            _topFloorIndicator.SetActive(false);

            _animationRoot.localPosition = Vector3.zero;
            _stageVisualsRoot.localPosition = Vector3.zero;

            if (_menuObject == null)
            {
                BuildStageMenuVisuals();
            }
        }

        /// <summary>
        /// A restart leaves the current visuals in place; any other teardown zeroes the roots and
        /// rebuilds the menu backdrop, which also clears stage backgrounds.
        /// </summary>
        void SessionDestroyed(ValdaroSession session, bool isRestart)
        {
            if (isRestart)
            {
                return;
            }


            _animationRoot.localPosition = Vector3.zero;
            _stageVisualsRoot.localPosition = Vector3.zero;
            BuildStageMenuVisuals();
        }

        /// <summary>
        /// Clears the current objects and builds the menu object; without a prefab it is the first
        /// stage's menu background.
        /// </summary>
        void BuildStageMenuVisuals(GameObject menuPrefab = null)
        {
            // Clearing without the save flag returns the menu object and every background and
            // destroys the end section, so showing the menu drops the stage visuals.
            ClearObjectsIfNeeded();
            // When the first stage has no menu background prefab, nothing is spawned but the
            // clearing above still happens.
            menuPrefab = menuPrefab ?? ContentManager.Stages.First().Visuals.MenuBackgroundPrefab;

            float camOffset = _gameCamera.AdjustmentOffset;
            Vector3 pos = new Vector3(0, camOffset, 0);

            if (menuPrefab != null)
            {
                _menuObject = PoolHandler.GetInstance<SimplePoolable>(menuPrefab, _stageVisualsRoot, pos, Quaternion.identity);
            }
        }

        /// <summary>
        /// Attaches every parallax layer under the visuals root to the target, passing the invert
        /// flag through. Transitions use the animation root with true and then the camera with
        /// false.
        /// </summary>
        void ReparentBackgrounds(Transform target, bool invert)
        {
            ParallaxBackground[] parallaxBackgrounds =
                _stageVisualsRoot.GetComponentsInChildren<ParallaxBackground>();

            foreach (ParallaxBackground parallaxBackground in parallaxBackgrounds)
            {
                parallaxBackground.Attach(target, invert);
            }
        }

        /// <summary>
        /// The first objective, a revived one and a restarted one only move the lift and skip the
        /// scroll. Otherwise it scrolls down by the previous objective's height, then waits until
        /// both the tween and the lift have settled before clearing IsInTransition.
        /// </summary>
        IEnumerator HandleObjectiveTransitionAsync(IStageSession session, Action<IObjectiveSession> callback)
        {
            IObjectiveSession activeObjective = session.CurrentObjective;
            IObjectiveSession prevObjective = session.PreviousObjective;
            IObjectiveSession pendingObjective = session.PendingObjective;
            IObjectiveSession delayedDestroyObjective = session.DelayedDestroyObjective;
            ILift lift = session.Lift;
            Stage stage = session.Stage;

            // Returning here leaves IsInTransition false, since the flag is only set below.
            if (prevObjective == null || activeObjective.WasRevived || activeObjective.WasRestarted)
            {
                AnimateLiftInPlace(lift, activeObjective);
                ReparentBackgrounds(_gameCamera.transform, false);
                yield break;
            }

            IsInTransition = true;

            float duration = _objectiveChangeTween.Duration;
            Ease ease = _objectiveChangeTween.Ease;
            _stageVisualsRoot.parent = null; // Will make visuals scroll without the level history.

            // The visuals root was detached just above, so zeroing the animation root left from
            // the last scroll does not move the backgrounds; objectives were returned to the level
            // parent when that scroll finished.
            _animationRoot.localPosition = Vector3.zero;

            // The scroll distance is the objective's fixed movement when it has one, otherwise
            // floors times level height; for example, 3 floors with a level height of 2 give 6
            // units.
            float levelHeight = Valdaro.Core.ContentManager.Stages.Constants.LevelHeight;

            // Cache amount to move background using full level height in case one has a fixed movement.
            float backgroundMovement = prevObjective.HasFixedMovement
                ? prevObjective.Objective.FixedTransitionMovement
                : prevObjective.Objective.NumberOfFloors * levelHeight;

            foreach (var b in _backgrounds)
            {
                b.transform.parent = _stageVisualsRoot;

                // For example, with 3 backgrounds and a movement of 6, a background at y -2 is
                // lifted 18 units to y 16 before the whole root slides down 6.
                if (stage.Visuals.SupportsBackgroundScrolling)
                {
                    // NOTE: Background layers in stage aren't meant to scroll based on how many floors are in the current objective.
                    // They are meant to scroll by how much the visible part of the level changes in an objective.

                    // If the background has scrolled down out of view, move it up again.
                    if (b.transform.position.y < -1f)
                    {
                        // This should move the backgrounds up the height of at least one objective.
                        // When moving down in the next step, they will scroll the full objective without showing the space between objectives.
                        b.transform.Translate(0, backgroundMovement * _backgrounds.Count, 0);
                    }
                }
            }

            // Reparent before tween so it'll work correctly.
            _stageVisualsRoot.parent = _animationRoot;

            // Every object that must scroll is placed under the animation root, so one local-Y
            // tween moves them all by the same amount.
            prevObjective.RootObject.parent = _animationRoot;
            activeObjective.RootObject.parent = _animationRoot;

            if (pendingObjective != null)  // Last objective wouldn't be created there's no more pending objective.
            {
                pendingObjective.RootObject.parent = _animationRoot;
            }

            // The delayed destroy objective is the inactive objective instantiated for pool size change.
            if (delayedDestroyObjective != null)
            {
                delayedDestroyObjective.RootObject.parent = _animationRoot;
            }

            // The lift visual scrolls with the level here; AnimateLiftInPlace later moves it under
            // the level parent.
            lift.Visual.Transform.parent = _animationRoot;

            ReparentBackgrounds(_animationRoot, true);

            // Tweens the animation root from 0 to minus the scroll distance with the configured
            // ease. On completion the callback gets the previous objective first, then the
            // objectives go back to the level parent, and finally the lift is sent into position.
            Tweener tween = _animationRoot.DOLocalMoveY(-backgroundMovement, duration, false)
                .SetEase(ease)
                .OnComplete(() =>
                {
                    callback.SafeInvoke(prevObjective);

                    activeObjective.RootObject.parent = _levelParent;

                    if (pendingObjective != null)
                    {
                        pendingObjective.RootObject.parent = _levelParent;
                    }

                    prevObjective.RootObject.parent = _levelParent;

                    if (delayedDestroyObjective != null)
                    {
                        delayedDestroyObjective.RootObject.parent = _levelParent;
                    }

                    AnimateLiftInPlace(lift, activeObjective);
                });

            ObjectiveTransitionStarted.SafeInvoke(tween, _objectiveChangeTween);

            // Checked once per frame; the lift only starts moving in the tween's completion
            // callback, so the loop covers both phases.
            while (tween.IsActive() || lift.IsMovingIntoPosition)
            {
                yield return null;
            }

            IsInTransition = false;
            // Parallax layers follow the camera again once the scroll and the lift have finished.
            ReparentBackgrounds(_gameCamera.transform, false);
        }

        void AnimateLiftInPlace(ILift lift, IObjectiveSession activeObjective)
        {
            // The lift target is the y of the objective's first level, so the objective must have
            // at least one level.
            float startY = activeObjective.Levels.First().YPosition;
            lift.GetIntoPosition(_objectiveChangeLiftTween, startY, _levelParent, activeObjective.Objective.LiftMovementDelay);
        }

        void ResetIndicator()
        {
            // Moving it under this object's parent detaches it from any platform before it is
            // hidden.
            _topFloorIndicator.transform.parent = transform.parent;
            _topFloorIndicator.SetActive(false);
        }

        /// <summary>
        /// The menu object is always returned to the pool. With the save flag, the end section and
        /// backgrounds are kept; otherwise backgrounds are pooled in play mode and destroyed
        /// immediately in the editor.
        /// </summary>
        void ClearObjectsIfNeeded(bool saveStagebackground = false)
        {
            if (_menuObject != null)
            {
                PoolHandler.AddInstanceToPool(_menuObject);
                _menuObject = null;
            }

            if (saveStagebackground)
            {
                return;
            }

            if (_endSection != null)
            {
                Destroy(_endSection);
                _endSection = null;
            }

            foreach (StageBackground b in _backgrounds)
            {
                if (Application.isPlaying)
                {
                    PoolHandler.AddInstanceToPool(b);
                }
                else
                {
                    DestroyImmediate(b.gameObject);
                }
            }

            _backgrounds.Clear();
        }

        /// <summary>
        /// Runs when an objective build starts. In play mode, a repeat of the last built stage
        /// keeps its backgrounds and only adds an end section for a last objective. A new stage, or
        /// one with no backgrounds yet, gets a fresh stack.
        /// </summary>
        public void BuildStageVisuals(IObjectiveSession objectiveSession, Stage stage)
        {
            // Cleans up the menu visual & makes it so it doesn't create duplicates for the first stage it's built.
            if (Application.isPlaying)
            {
                // Outside play mode nothing is cleared before building.
                ClearObjectsIfNeeded(stage == LastBuiltStage);
            }

            // Only add the end section for the last objective when the stage has an end piece.
            bool addEndSection = false;

            if (objectiveSession != null)
            {
                // A null session skips the end section and builds the full background stack.
                addEndSection = objectiveSession.IsLastObjective && stage.Visuals.FirstLayerEndPiece != null;

                if (addEndSection)
                {
                    // The end piece sits at the top of the objective: a root at y 10 with height
                    // 24 places it at x 0, y 34.
                    float y = objectiveSession.RootObject.position.y + objectiveSession.Height;
                    Vector3 endSectionPosition = new Vector3(0f, y);
                    _endSection = Instantiate(stage.Visuals.FirstLayerEndPiece,
                                              endSectionPosition,
                                              Quaternion.identity,
                                              _stageVisualsRoot);

                    // Backgrounds whose pivot lies more than one unit above the view's top are
                    // returned to the pool; ToArray lets the list be edited inside the loop.
                    foreach (StageBackground background in _backgrounds.Where(b => b.transform.position.y > _viewBounds.yMax + 1f).ToArray())
                    {
                        PoolHandler.AddInstanceToPool(background);
                        _backgrounds.Remove(background);
                    }
                }
            }

            // The same stage with backgrounds already present keeps them instead of stacking
            // another set.
            if (stage == LastBuiltStage && _backgrounds.Any())
            {
                return;
            }

            float camOffset = _gameCamera.AdjustmentOffset;

            foreach (var background in stage.Visuals.FirstLayerBackgrounds)
            {
                Vector3 pos = new Vector3(0, camOffset, 0);
                StageBackground obj = null;

                if (Application.isPlaying)
                {
                    obj = PoolHandler.GetInstance<StageBackground>(background, _stageVisualsRoot, pos, Quaternion.identity);
                }
                else
                {
                    obj = Instantiate(background, pos, Quaternion.identity, _stageVisualsRoot).GetComponent<StageBackground>();
                }

                // Each piece starts where the previous one ends: with an offset of 1 and a first
                // piece 10 units tall, the second is placed at y 11.
                camOffset += obj.Renderer.bounds.size.y;
                _backgrounds.Add(obj);

                if (addEndSection)
                {
                    // With an end section only one background is added, and the rest of the list
                    // is skipped.
                    return; // Just add the first background if we're adding the end section.
                }
            }
        }

        public void SetupBuiltObjective(IObjectiveSession session, bool isPending) { }

        /// <summary>
        /// Parks and hides the marker so it is not left as a child of a platform from the stage
        /// being torn down.
        /// </summary>
        public void PrepareForStageDestroy(IStageSession stageSession)
        {
            ResetIndicator();
        }

        /// <summary>
        /// The coroutine runs on this component, and the callback is invoked from the tween's
        /// completion handler.
        /// </summary>
        public void RunObjectiveTransition(IStageSession session, Action<IObjectiveSession> completedCallback)
        {
            StartCoroutine(HandleObjectiveTransitionAsync(session, completedCallback));
        }

        /// <summary>
        /// Built visuals are reused when the session's current stage, or nextStage if there is no
        /// session, is the last built stage. In that case both roots tween back to zero over 0.4
        /// seconds and parallax layers reset over the same time; otherwise the roots snap to zero.
        /// </summary>
        public void ResetVisuals(IValdaroSession session, Stage nextStage)
        {
            _logger.LogDebug("ResetVisuals");

            bool usedBuiltVisuals = false;

            // With a session present, nextStage is not consulted at all.
            if (session != null && session.CurrentStage.Stage == LastBuiltStage)
            {
                usedBuiltVisuals = true;
            }
            else if (session == null && nextStage == LastBuiltStage)
            {
                usedBuiltVisuals = true;
            }

            if (usedBuiltVisuals)
            {
                _animationRoot.DOLocalMoveY(0f, .4f, false);
                _stageVisualsRoot.DOLocalMoveY(0f, .4f, false);
            }
            else
            {
                _animationRoot.localPosition = Vector3.zero;
                _stageVisualsRoot.localPosition = Vector3.zero;
            }

            if (!usedBuiltVisuals)
            {
                return;
            }

            ParallaxBackground[] parallaxBackgrounds =
                _stageVisualsRoot.GetComponentsInChildren<ParallaxBackground>();

            const float animationDuration = .4f;
            foreach (ParallaxBackground parallaxBackground in parallaxBackgrounds)
            {
                parallaxBackground.Reset(animationDuration);
            }
        }
    }
}
