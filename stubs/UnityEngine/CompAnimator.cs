// Stand-in for UnityEngine.Animator, AnimatorStateInfo, StateMachineBehaviour, AnimationClip and the legacy
// Animation component: no controller graph and no clips are evaluated; an Animator keeps the parameters set
// on it (bools, ints, floats, triggers until reset) and its speed, an Animation the clip it was told to play.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
    }

    public struct AnimatorStateInfo
    {
    }

    /// <summary>A script on an animator state; the controller that would call it is not part of the stand-in.</summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
        {
        }
    }

    public class Animator : Behaviour
    {
        [SerializeField] private float _speed = 1f;
        [NonSerialized] private Dictionary<string, object> _parameters;

        private Dictionary<string, object> Parameters => _parameters ??= new Dictionary<string, object>();

        public float speed
        {
            get => _speed;
            set => _speed = value;
        }

        public void SetBool(string name, bool value) => Parameters[name] = value;

        public bool GetBool(string name) => Parameters.TryGetValue(name, out var v) && v is bool b && b;

        public void SetInteger(string name, int value) => Parameters[name] = value;

        public void SetFloat(string name, float value) => Parameters[name] = value;

        /// <summary>A trigger stays set until ResetTrigger.</summary>
        public void SetTrigger(string name) => Parameters[name] = Trigger.Set;

        public void ResetTrigger(string name) => Parameters.Remove(name);

        private enum Trigger
        {
            Set
        }
    }

    /// <summary>The legacy Animation component.</summary>
    public class Animation : Behaviour
    {
        [SerializeField] private AnimationClip _clip;
        [NonSerialized] private string _playing;

        /// <summary>Plays the default clip.</summary>
        public void Play()
        {
            if (_clip != null)
            {
                _playing = _clip.name;
            }
        }

        public void Play(string animation)
        {
            _playing = animation;
        }
    }
}
