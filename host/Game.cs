// The start: does what the Unity player does for this game and no more. It registers the game's scenes,
// loads "MFLogo", runs frames at a fixed step and turns typed commands into input (taps on buttons,
// pointer presses on event triggers, keys), printing the screens the game shows.
using System;
using System.Collections.Generic;
using System.Linq;
using Fox.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Valdaro.Host
{
    public static class Game
    {
        public const float FrameStep = 1f / 30f;

        private static string _shownScreens = "";

        /// <summary>Registers the scenes and loads the first one, as the player does on launch.</summary>
        public static void Boot()
        {
            // VALDARO_TRACE=1 prints the stack trace under each logged exception.
            if (Environment.GetEnvironmentVariable("VALDARO_TRACE") == "1")
                Application.logMessageReceived += (message, stackTrace, type) =>
                {
                    if (type == LogType.Exception)
                        Console.WriteLine(stackTrace);
                };
            Scenes.Register();
            SceneManager.LoadScene("MFLogo");
        }

        public static void Wait(float seconds)
        {
            var frames = Math.Max(1, (int)Math.Round(seconds / FrameStep));
            for (var i = 0; i < frames; i++)
            {
                PlayerLoop.Step(FrameStep);
                ReportScreens();
            }
        }

        private static IEnumerable<T> Active<T>() where T : Component => UnityEngine.Object.FindObjectsOfType<T>().Where(Visible);

        /// <summary>Active, and under no disabled Canvas: a screen hidden by disabling its own canvas (and
        /// raycaster) is neither shown nor tappable, as in Unity.</summary>
        private static bool Visible(Component c)
        {
            if (!c.gameObject.activeInHierarchy)
                return false;
            for (var t = c.transform; t != null; t = t.parent)
            {
                var canvas = t.GetComponent<Canvas>();
                if (canvas != null && !canvas.enabled)
                    return false;
            }
            return true;
        }

        public static string[] ShownScreens() => Active<ScreenBase>().Select(s => s.GetType().Name).Distinct().ToArray();

        private static void ReportScreens()
        {
            var shown = string.Join(", ", ShownScreens());
            if (shown == _shownScreens)
                return;
            _shownScreens = shown;
            Console.WriteLine($"[screen] {shown}");
        }

        private static PointerEventData Pointer(GameObject target) => new PointerEventData(EventSystem.current) { pointerEnter = target };

        /// <summary>Clicks the active Button or Toggle whose object has this name.</summary>
        public static bool Tap(string name)
        {
            var target = Active<Selectable>().FirstOrDefault(s => s.name == name && (s is Button || s is Toggle));
            if (target == null)
                return false;
            var data = Pointer(target.gameObject);
            Dispatch(() =>
            {
                target.OnPointerDown(data);
                ((IPointerClickHandler)target).OnPointerClick(data);
            });
            return true;
        }

        /// <summary>As Unity's event system does, an exception in a handler is logged and the game goes on.</summary>
        private static void Dispatch(Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>Pointer down (or up) on the active EventTrigger whose object has this name.</summary>
        public static bool Press(string name, bool down)
        {
            var target = Active<EventTrigger>().FirstOrDefault(t => t.name == name);
            if (target == null)
                return false;
            if (down)
                Dispatch(() => target.OnPointerDown(Pointer(target.gameObject)));
            else
                Dispatch(() => target.OnPointerUp(Pointer(target.gameObject)));
            return true;
        }

        public static void Key(KeyCode key, bool down) => Input.SetKey(key, down);

        /// <summary>The shown screens with their active texts and the buttons that can be tapped.</summary>
        public static string Look()
        {
            var lines = new List<string> { "screens: " + string.Join(", ", ShownScreens()) };
            foreach (var screen in Active<ScreenBase>())
            {
                lines.Add($"[{screen.GetType().Name}]");
                var texts = screen.GetComponentsInChildren<TMP_Text>().Where(Visible).Select(t => t.text).Where(t => !string.IsNullOrEmpty(t));
                lines.Add("  texts: " + string.Join(" | ", texts));
                var buttons = screen.GetComponentsInChildren<Selectable>().Where(Visible).Where(s => s is Button || s is Toggle).Select(s => s is Toggle t ? $"{s.name}({(t.isOn ? "on" : "off")})" : s.name);
                lines.Add("  buttons: " + string.Join(", ", buttons));
                var triggers = screen.GetComponentsInChildren<EventTrigger>().Where(Visible).Select(t => t.name);
                if (triggers.Any())
                    lines.Add("  controls: " + string.Join(", ", triggers));
            }
            return string.Join(Environment.NewLine, lines);
        }
    }
}
