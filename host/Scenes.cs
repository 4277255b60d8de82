// The game's scenes as the host builds them (no scene files): each registered scene is a method that puts
// the scene's objects in place with the serialized values their jobs need.
using UnityEngine;
using UnityEngine.SceneManagement;
using Valdaro.Services;
using Valdaro.UI;
using static Valdaro.Host.SceneKit;

namespace Valdaro.Host
{
    internal static partial class Scenes
    {
        public static void Register()
        {
            SceneManager.RegisterScene("MFLogo", MFLogo);
            SceneManager.RegisterScene("Main", BuildMain);
            SceneManager.RegisterScene("Cutscene_Crown", BuildCutsceneCrown);
        }

        /// <summary>The splash: MFLogoPanel on its canvas with its own camera, and the AnalyticsManager that
        /// outlives it; MFLogoPanel loads "Main".</summary>
        private static void MFLogo()
        {
            Add<AnalyticsManager>("AnalyticsManager");
            var camera = Add<Camera>("MFCamera");
            var canvas = Node("Canvas", null, true);
            Add<Canvas>(canvas);
            var panel = Add<MFLogoPanel>(Node("MFLogoPanel", canvas.transform, true), @"{ ""_loadingImages"": [ {} ] }");
            Set(panel, "_mfCamera", camera);
        }
    }
}
