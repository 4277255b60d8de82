// Stand-in for Unity's player loop: the host calls Step once a frame; stand-ins that need a
// per-frame tick (tweens, ads) subscribe to LateTick.
using System;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        public static event Action LateTick;

        /// <summary>Host side: runs one frame of the given length in seconds.</summary>
        public static void Step(float deltaTime)
        {
            Networking.HttpExchange.AwaitPending();
            Engine.Step(deltaTime);
        }

        internal static void RaiseLateTick()
        {
            LateTick?.Invoke();
        }
    }
}
