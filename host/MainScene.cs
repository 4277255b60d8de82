// The "Main" scene: the game's managers, camera, canvas and ValdaroScreenManager as the game's scene holds
// them.
using UnityEngine;
using static Valdaro.Host.SceneKit;

namespace Valdaro.Host
{
    internal static partial class Scenes
    {
        private static void BuildMain()
        {
        }
    }
}
