// Stand-in for Unity's player loop: the host calls Step once a frame and Focus when the app gains or loses
// focus; stand-ins that need a per-frame tick (tweens, ads) subscribe to LateTick.
using System;
using System.Linq;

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

        /// <summary>Host side: the player gives the app focus (true) or leaves it (false): OnApplicationFocus goes to
        /// every active and enabled script.</summary>
        public static void Focus(bool focus)
        {
            foreach (var mb in Object.FindObjectsOfType<MonoBehaviour>().Where(m => m.isActiveAndEnabled))
                Engine.Send(mb, "OnApplicationFocus", focus);
        }

        internal static void RaiseLateTick()
        {
            LateTick?.Invoke();
        }
    }
}
