/*
 * Empty serializable type used as the constants type argument of NotificationsLibrary.
 */
using System;
using Fox;
using Valdaro.User;
using Valdaro.Visuals;
using UnityEngine;

namespace Valdaro.Core {
    [Serializable]
    public class NotifcationConstants
    {
    }

}
