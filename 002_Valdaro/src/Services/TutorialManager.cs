/*
 * Drives the scripted tutorial from a serialized list of steps. Init hooks into the game manager
 * and the HUD, enables the component and raises TutorialStarted. When a spawned passenger matches
 * steps by objective id and passenger number, its steps are stored and its state changes are
 * watched. Entering a step's state applies that step's animator changes and fires its tutorial
 * events, most after their own delay. Update waits for the first thrust to switch the tracked
 * passenger to riding, and StageCompleted unhooks the game manager and disables the component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Valdaro.Services
{
    public class TutorialManager : Singleton<TutorialManager>, ITutorialManager
    {
        /// <summary>
        /// One authored row: the passenger it applies to (objective id plus passenger number), the
        /// state that fires it, and the animator changes and tutorial events it runs. The objective
        /// id defaults to "1".
        /// </summary>
        [Serializable]
        public class TutorialInfoStep
        {
            [UsedImplicitly, SerializeField]
            string _name;
            [UsedImplicitly, SerializeField]
            string _objectiveId = "1";
            [UsedImplicitly, SerializeField]
            int _passengerNumber;
            [UsedImplicitly, SerializeField]
            PassengerState _state;
            [UsedImplicitly, SerializeField]
            List<TriggerAnimationData> _triggers;
            [UsedImplicitly, SerializeField]
            List<TutorialEventData> _tutorialEventTypes;

            public string Name
            {
                get => _name;
            }
            public List<TriggerAnimationData> Triggers
            {
                get => _triggers;
            }

            public List<TutorialEventData> TutorialEventTypes
            {
                get => _tutorialEventTypes;
            }

            public int PassengerNumber
            {
                get => _passengerNumber;
            }
            public PassengerState State
            {
                get => _state;
            }
            public string ObjectiveId
            {
                get => _objectiveId;
            }
        }

        /// <summary>
        /// Several steps may match the same passenger, typically one per state, and all matching
        /// steps are stored together.
        /// </summary>
        [UsedImplicitly, SerializeField] List<TutorialInfoStep> _infoSteps;

        /// <summary>
        /// Filled by PassengerSpawned; a later spawn matching the same passenger replaces its step
        /// array.
        /// </summary>
        readonly Dictionary<IPassenger, TutorialInfoStep[]> _activeInfos = new Dictionary<IPassenger, TutorialInfoStep[]>();
        IGameManager _gameManager;
        ValdaroScreenManager _screenManager;
        ISoundManager _soundManager;
        ILift _lift;
        bool _didSteer;
        /// <summary>
        /// The most recent spawned passenger that matched any step; Update animates this passenger.
        /// </summary>
        IPassenger _currentPassenger;
        HUDPanel _hud;

        /// <summary>
        /// Set by the HUD thrust button; Update consumes it only while the first move is still
        /// pending.
        /// </summary>
        bool _userDidThrust;
        /// <summary>
        /// Latches after the first move so the riding switch happens once.
        /// </summary>
        bool _firstMoveDone;

        /// <summary>
        /// True only while the lift captured in Init is moving into position.
        /// </summary>
        public bool IsControllingScene
        {
            get
            {
                return _lift != null && _lift.IsMovingIntoPosition;
            }
        }

        public event Action TutorialStarted;
        public event Action ReadyForInput;
        public event Action DisableIntroCam;
        public event Action<bool> ShowButtonFx;
        public event Action PassengerReadyForDropoff;

        /// <summary>
        /// Must run before Update does anything, since Update checks for a game manager. The lift
        /// is read once here, and enabling the component lets Update run.
        /// </summary>
        public void Init(IGameManager manager)
        {
            _gameManager = manager;
            _screenManager = this.GetScreenManager();
            _soundManager = this.GetSoundManager();
            _hud = NorreVio.GetObject<HUDPanel>();
            _lift = manager.CurrentLift;
            manager.StageCompleted += StageCompleted;
            manager.PassengerSpawned += PassengerSpawned;
            _hud.ThrustUpButtonPressed += ThrustButtonPressed;
            this.enabled = true;

            TutorialStarted.SafeInvoke();
        }

        void ThrustButtonPressed()
        {
            _userDidThrust = true;
        }

        /// <summary>
        /// Unsubscribes from the game manager and disables the component, so Update stops after the
        /// stage ends.
        /// </summary>
        void StageCompleted(StageCompletedData obj)
        {
            _gameManager.StageCompleted -= StageCompleted;
            _gameManager.PassengerSpawned -= PassengerSpawned;

            enabled = false;
        }

        [UsedImplicitly]
        void Update()
        {
            // This runs once, on the first thrust after the tutorial starts; it waits until a
            // matching spawn has set _currentPassenger.
            if (_userDidThrust == true && _firstMoveDone == false && _gameManager != null && _currentPassenger != null)
            {
                // First tutorial segments -- passenger switch to ride & call player get idle from the start in the first step
                _currentPassenger.Visual.Animator.SetInteger("InTutorial", 2);
                // The step is completed by firing Riding right after InTutorial is set to 2.
                _currentPassenger.Visual.Animator.SetTrigger("Riding");

                // Listeners learn the tracked passenger can now be dropped off.
                PassengerReadyForDropoff.SafeInvoke();

                _firstMoveDone = true;
                // Clearing the flag means later thrusts are not taken as pending input.
                _userDidThrust = false;
            }
        }

        void PassengerSpawned(PassengerSpawnedData passengerData)
        {
            // Steps are matched by string objective id and passenger number; for example,
            // passenger 0 in objective "1" gets every step with those two values, in list order.
            TutorialInfoStep[] infos = _infoSteps.Where(i => i.ObjectiveId == passengerData.Session.CurrentObjective.Id && i.PassengerNumber == passengerData.PassengerNumber).ToArray();

            if (infos.Any())
            {
                _activeInfos[passengerData.Passenger] = infos;
                _currentPassenger = passengerData.Passenger;
                // Only passengers with matching steps get this handler, so the lookup in
                // PassengerStateChanged finds an entry.
                passengerData.Passenger.StateChanged += PassengerStateChanged;
            }
        }

        /// <summary>
        /// Runs each stored step whose state equals the new state; the old state is not used.
        /// </summary>
        void PassengerStateChanged(IPassenger passenger, PassengerState newState, PassengerState oldState)
        {
            foreach (TutorialInfoStep info in _activeInfos[passenger])
            {
                if (info.State == newState)
                {
                    if (info.Triggers.Count > 0 )
                    {
                        foreach (TriggerAnimationData triggerMethods in info.Triggers)
                        {
                            switch (triggerMethods.Type)
                            {
                                case AnimationTriggerType.Trigger:
                                    {
                                        // Delayed calls ignore time scale, so they still fire
                                        // while the game is paused.
                                        TriggerAnimationData data = triggerMethods;

                                        DOVirtual.DelayedCall(triggerMethods.Delay, () =>
                                        {
                                            passenger.Visual.Animator.SetTrigger(data.Trigger);
                                        }, true);

                                        break;
                                    }

                                case AnimationTriggerType.Bool:
                                    {
                                        TriggerAnimationData data = triggerMethods;

                                        DOVirtual.DelayedCall(triggerMethods.Delay, () =>
                                        {
                                            passenger.Visual.Animator.SetBool(data.Trigger, data.IsOn);
                                        }, true);

                                        break;
                                    }

                                case AnimationTriggerType.Int:
                                    {
                                        TriggerAnimationData data = triggerMethods;

                                        DOVirtual.DelayedCall(triggerMethods.Delay, () =>
                                        {
                                            // The float value is truncated to an int, so 2.7
                                            // becomes 2.
                                            passenger.Visual.Animator.SetInteger(data.Trigger, (int)data.Value);
                                        }, true);

                                        break;
                                    }

                                case AnimationTriggerType.Float:
                                    {
                                        TriggerAnimationData data = triggerMethods;

                                        DOVirtual.DelayedCall(triggerMethods.Delay, () =>
                                        {
                                            passenger.Visual.Animator.SetFloat(data.Trigger, data.Value);
                                        }, true);

                                        break;
                                    }
                            }
                        }
                    }

                    foreach (TutorialEventData tutorialEventType in info.TutorialEventTypes)
                    {
                        switch (tutorialEventType.Type)
                        {
                            case TutorialEventType.TutorialStarted:
                                DOVirtual.DelayedCall(tutorialEventType.Delay, () =>
                                {
                                    TutorialStarted.SafeInvoke();
                                }, true);
                                break;

                            case TutorialEventType.ReadyForInput:
                                DOVirtual.DelayedCall(tutorialEventType.Delay, () =>
                                {
                                    ReadyForInput.SafeInvoke();
                                }, true);
                                break;

                            case TutorialEventType.ShowButtonFx:
                                DOVirtual.DelayedCall(tutorialEventType.Delay, () =>
                                {
                                    ShowButtonFx.SafeInvoke(true);
                                }, true);
                                break;

                            case TutorialEventType.HighlightPlatform:
                                // This and ResetPlatformColor act immediately; the entry's delay
                                // is not used for them.
                                IPlatform highPlatform = _gameManager.StageSession.CurrentObjective.FindHighestPlatformOfColor(passenger.Profile);

                                if (highPlatform != null)
                                {
                                    highPlatform.Visual.Highlight();
                                }
                                break;

                            case TutorialEventType.ResetPlatformColor:
                                IPlatform resetPlatform = _gameManager.StageSession.CurrentObjective.FindHighestPlatformOfColor(passenger.Profile);

                                // Skipped when the highest platform of that colour is the
                                // passenger's own platform; otherwise it is recoloured after one
                                // second.
                                if (resetPlatform != null && resetPlatform != passenger.Platform)
                                {
                                    resetPlatform.SetToColorWithDelay(passenger.Profile, 1f);
                                }

                                break;

                            case TutorialEventType.PlayHelloSound:
                                DOVirtual.DelayedCall(tutorialEventType.Delay, () =>
                                {
                                    _soundManager.PlayClip("TutorialWave");
                                }, true);
                                break;

                            case TutorialEventType.DisableIntroCam:
                                DOVirtual.DelayedCall(tutorialEventType.Delay, () =>
                                {
                                    DisableIntroCam.SafeInvoke();
                                }, true);
                                break;

                            case TutorialEventType.ShowTutorialPopup:
                                // After the entry's delay the popup opens. Half a second later the
                                // game is paused unless the popup was already closed. Closing
                                // unpauses, raises ReadyForInput and, on level 1, shows the button
                                // effect.
                                DOVirtual.DelayedCall(tutorialEventType.Delay, () =>
                                {
                                    bool popupClosed = false;
                                    Delay(0.5f, () =>
                                    {
                                        if (!popupClosed)
                                        {
                                            _gameManager.Pause();
                                        }
                                    });

                                    _screenManager.ShowPopup<TutorialPopup>().Init(_gameManager.StageSession.CurrentObjective.Objective.LevelNumber, (() =>
                                    {
                                        popupClosed = true;
                                        _gameManager.UnPause();
                                        ReadyForInput.SafeInvoke();

                                        if(_gameManager.StageSession.CurrentObjective.Objective.LevelNumber == 1)
                                        {
                                            ShowButtonFx.SafeInvoke(true);
                                        }
                                    }));
                                }, true);
                                break;
                        }
                    }
                }
            }
        }
    }
}
