/*
 * Feeds the generic content library the notification list serialized in _notifications, with the
 * empty NotifcationConstants as its constants type.
 */
using System.Collections.Generic;
using Fox.Helpers;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Valdaro.Core {
    public class NotificationsLibrary: GenericContentLibrary<Notification, NotifcationConstants>
    {
        [SerializeField] [UsedImplicitly]
        private List<Notification> _notifications;

        protected override List<Notification> Contents => _notifications;
    }

}
