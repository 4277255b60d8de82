// The "Cutscene_Crown" scene: loaded additively by ValdaroScreenManager when the last tower stage is
// completed; its CutsceneController fades the cover out, runs the crown animation for its fixed length and
// unloads the scene again.
using UnityEngine;
using UnityEngine.UI;
using static Valdaro.Host.SceneKit;

namespace Valdaro.Host
{
    internal static partial class Scenes
    {
        private static void BuildCutsceneCrown()
        {
            var root = Node("Cutscene_Crown");
            var camera = Add<Camera>("CutsceneCamera", root.transform);
            camera.orthographicSize = OrthographicSize;
            camera.depth = -1f;
            var crown = Node("CrownScene", root.transform);
            crown.SetActive(false);
            Add<ParticleSystem>("Fireworks", root.transform);
            var animation = Node("CrownAnimation", root.transform);
            var animator = Add<Animator>(animation);
            animator.enabled = false;
            Add<AnimatorHelp>(animation, @"{ ""fireworks"": ""#Fireworks"", ""crownScene"": ""#CrownScene"", ""_celebrators"": [] }");
            var canvas = Node("CutsceneCanvas", root.transform, true);
            Add<Canvas>(canvas, @"{ ""renderMode"": ""ScreenSpaceCamera"" }").worldCamera = camera;
            Add<Image>(Node("Fade", canvas.transform, true), @"{ ""color"": { ""r"": 0, ""g"": 0, ""b"": 0, ""a"": 1 } }");
            Add<CutsceneController>(root, @"{
                ""_startCutsceneOnAwake"": false,
                ""_fadeImage"": ""#CutsceneCanvas/Fade"",
                ""_mainAnimator"": ""#CrownAnimation"",
                ""_cutsceneCamera"": ""#CutsceneCamera"" }");
        }
    }
}
