/*
 * Serializable rows used by tutorial steps. TriggerAnimationData names an animator parameter, how
 * to change it and after how many seconds. IsOn is used for bools, Value for floats and truncated
 * ints, and neither for plain triggers. TutorialEventData pairs a tutorial event type, defaulting
 * to None, with a delay in seconds; both expose their fields read-only.
 */
using System;
using JetBrains.Annotations;
using Valdaro.Gameplay;
using UnityEngine;

namespace Valdaro.Services
{
    [Serializable]
    public class TriggerAnimationData
    {
        [UsedImplicitly, SerializeField] string _trigger;
        [UsedImplicitly, SerializeField] float _delay;
        [UsedImplicitly, SerializeField] bool _isOn;
        [UsedImplicitly, SerializeField] float _value;
        [UsedImplicitly, SerializeField] AnimationTriggerType _type;

        public string Trigger
        {
            get
            {
                return _trigger;
            }
        }

        public float Delay
        {
            get
            {
                return _delay;
            }
        }

        public bool IsOn
        {
            get
            {
                return _isOn;
            }
        }

        /// <summary>
        /// Used as the float value, and truncated for the int case.
        /// </summary>
        public float Value
        {
            get
            {
                return _value;
            }
        }

        public AnimationTriggerType Type
        {
            get { return _type; }
        }
    }

    [Serializable]
    public class TutorialEventData
    {
        /// <summary>
        /// None matches no case in the step handler, so such an entry does nothing.
        /// </summary>
        [UsedImplicitly, SerializeField] TutorialEventType _type = TutorialEventType.None;
        [UsedImplicitly, SerializeField] float _delay;

        public float Delay
        {
            get { return _delay; }
        }

        public TutorialEventType Type
        {
            get { return _type; }
        }
    }
}
