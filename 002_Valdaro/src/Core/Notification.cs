/*
 * Holds one notification's configuration: its id, content and Android title keys, large icon name,
 * session interval map, delay in hours, repeat interval and linked gift id. Payload builds a
 * dictionary that holds the id under the key "Id" and caches it, so later calls return the same
 * instance. ReadValues copies nothing, and Clone makes a shallow copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fox.Helpers;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Valdaro.Core {
    
    [Serializable]
    public class Notification : IUpdateable<Notification>
    {
        public static class NotificationFields
        {
            /// <summary>
            /// nameof makes this constant the string "Id", which is the key Payload stores the id
            /// under.
            /// </summary>
            public const string Id = nameof(Id);
        }

        [SerializeField] [UsedImplicitly] private string _id;
        [SerializeField] [UsedImplicitly] private string _contentKey;
        [SerializeField] [UsedImplicitly] private string _androidTitleKey;
        [SerializeField] [UsedImplicitly] private string _androidLargeIconName;
        [SerializeField] [UsedImplicitly] private int[] _sessionIntervalMap;
        [SerializeField] [UsedImplicitly] private int _delayInHours;
        [SerializeField] [UsedImplicitly] private NotificationRepeatInterval _interval;
        [GiftId] [SerializeField] [UsedImplicitly] private string _connectedGiftId;
        private IDictionary _payLoad;

        public string ConnectedGiftId => _connectedGiftId;

        public int DelayInHours => _delayInHours;

        public NotificationRepeatInterval Interval => _interval;

        public int[] SessionIntervalMap => _sessionIntervalMap;

        public string AndroidTitleKey
        {
            get => _androidTitleKey;
            set => _androidTitleKey = value;
        }

        public string ContentKey => _contentKey;

        public string AndroidLargeIconName => _androidLargeIconName;

        public IDictionary Payload
        {
            get
            {
                // Built once on first access. MemberwiseClone copies this reference, so a clone
                // made after that point shares the same dictionary.
                if (_payLoad != null) return _payLoad;
                _payLoad = new Dictionary<string, string>();
                _payLoad[NotificationFields.Id] = Id;
                return _payLoad;
            }
        }

        public string Id => _id;
        
        public void ReadValues(Notification source) { }

        public Notification Clone()
        {
            return (Notification) MemberwiseClone();
        }
    }

}
