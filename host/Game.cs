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
            // The player has focus from its first frame on, and the engine tells the scripts so.
            PlayerLoop.Focus(true);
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

        /// <summary>The player leaves the app as it ends (on a phone an app loses focus before it is closed), and
        /// the saves the game hands to the thread pool finish before the program ends.</summary>
        public static int Settle()
        {
            PlayerLoop.Focus(false);
            do
                System.Threading.Thread.Sleep(300);
            while (System.Threading.ThreadPool.PendingWorkItemCount > 0);
            return 0;
        }

        public static void Key(KeyCode key, bool down) => Input.SetKey(key, down);

        /// <summary>A finger taps the screen where the main camera shows the world point (x, y): the press lands
        /// on no UI element, so the event system's selection is cleared, as Unity's input module does.</summary>
        public static void TapWorld(float x, float y)
        {
            Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(x, y, 0f));
            EventSystem.current?.SetSelectedGameObject(null);
            Input.SetMouseButton(0, true);
            Wait(FrameStep);
            Input.SetMouseButton(0, false);
        }

        /// <summary>A finger drag across the screen's middle, DX pixels sideways over a few frames.</summary>
        public static void Swipe(float dx)
        {
            const int steps = 5;
            var start = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            Input.mousePosition = start;
            Input.SetMouseButton(0, true);
            Wait(FrameStep);
            for (var i = 1; i <= steps; i++)
            {
                Input.mousePosition = start + new Vector3(dx * i / steps, 0f, 0f);
                Wait(FrameStep);
            }
            Input.SetMouseButton(0, false);
        }

        /// <summary>Drags the active Slider whose object has this name to the value.</summary>
        public static bool Slide(string name, float value)
        {
            var target = Active<Slider>().FirstOrDefault(s => s.name == name);
            if (target == null)
                return false;
            target.value = value;
            return true;
        }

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
