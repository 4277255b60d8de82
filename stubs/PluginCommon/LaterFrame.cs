// Shared by the plug-in stand-ins (billing, ads, game services, Branch, OneSignal): runs a callback on a
// later frame, as the native plug-ins answer asynchronously. Driven by UnityEngine.PlayerLoop.LateTick.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StandIns
{
    internal static class LaterFrame
    {
        private static readonly List<KeyValuePair<long, Action>> Pending = new List<KeyValuePair<long, Action>>();
        private static long _ticks;
        private static bool _hooked;

        /// <summary>
        /// Runs the action at the end of the next frame (never in the frame that asked for it).
        /// </summary>
        public static void Run(Action action)
        {
            if (!_hooked)
            {
                PlayerLoop.LateTick += Tick;
                _hooked = true;
            }

            Pending.Add(new KeyValuePair<long, Action>(_ticks + 2, action));
        }

        private static void Tick()
        {
            _ticks++;
            var due = new List<Action>();
            for (var i = 0; i < Pending.Count; i++)
            {
                if (Pending[i].Key <= _ticks)
                {
                    due.Add(Pending[i].Value);
                    Pending.RemoveAt(i);
                    i--;
                }
            }

            foreach (var action in due)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
