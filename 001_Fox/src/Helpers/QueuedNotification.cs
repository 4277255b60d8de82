/*
 * A one-shot prompt waiting for the count value in TriggerValue; once answered or dismissed it is
 * marked consumed and keeps the answer. Its private fields are saved both by Unity and by JSON
 * under fixed names, while the getters are left out of JSON.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Fox.Helpers
{
    /// <summary>
    /// A prompt waiting for its trigger value. Setting the response consumes it.
    /// </summary>
    [Serializable]
    public class QueuedNotification
    {
        [SerializeField, JsonProperty("TriggerValue")] private int _triggerValue;
        [SerializeField, JsonProperty("HasBeenConsumed")] private bool _hasBeenConsumed;
        [JsonProperty("Response")] private bool? _response;

        public QueuedNotification()
        {
        }

        public QueuedNotification(int triggerValue, bool hasBeenConsumed, bool? response)
        {
            _triggerValue = triggerValue;
            _hasBeenConsumed = hasBeenConsumed;
            _response = response;
        }

        [JsonIgnore]
        public int TriggerValue => _triggerValue;

        [JsonIgnore]
        public bool HasBeenConsumed => _hasBeenConsumed;

        [JsonIgnore]
        public bool? Response
        {
            get { return _response; }
            // Any assignment consumes the prompt, null too, so a dismissal also counts as
            // consumed.
            set { Consume(value); }
        }

        internal void Consume(bool? response)
        {
            _response = response;
            _hasBeenConsumed = true;
        }
    }
}
