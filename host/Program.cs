// The host's entry point: boots the game and reads one command a line from standard input.
using System;
using System.Globalization;
using UnityEngine;

namespace Valdaro.Host
{
    public static class Program
    {
        /// <summary>
        /// Printed for any command word not handled below.
        /// </summary>
        private const string Help = "commands: wait SECONDS | tap NAME | press NAME | release NAME | key KEY down|up | touch COUNT | tapworld X Y | swipe DX | slide NAME VALUE | focus off|on | link URL | look | quit";

        public static int Main(string[] args)
        {
            Game.Boot();
            // Advances one frame before the first command, so boot-time work runs first.
            Game.Wait(Game.FrameStep);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Splits into at most two parts, so the argument keeps its inner spaces, for
                // example in multi-word slider names.
                var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                // Blank lines and lines starting with '#' are skipped without an echo or a frame
                // step.
                if (parts.Length == 0 || parts[0].StartsWith("#"))
                    continue;
                var arg = parts.Length > 1 ? parts[1].Trim() : "";
                Console.WriteLine("> " + line.Trim());
                switch (parts[0])
                {
                    case "wait":
                        // Invariant culture makes "0.5" parse in every locale. Text that does not
                        // parse throws here, and nothing in this loop catches it.
                        Game.Wait(float.Parse(arg, CultureInfo.InvariantCulture));
                        break;
                    case "tap":
                        Report(Game.Tap(arg), "no active button or toggle named " + arg);
                        break;
                    case "press":
                    case "release":
                        Report(Game.Press(arg, parts[0] == "press"), "no active control named " + arg);
                        break;
                    case "key":
                        var keyArgs = arg.Split(' ');
                        // Enum.Parse matches KeyCode names case-sensitively. Only a second word of
                        // exactly "up" releases the key; no second word or any other word presses
                        // it.
                        Game.Key(Enum.Parse<KeyCode>(keyArgs[0]), keyArgs.Length < 2 || keyArgs[1] != "up");
                        break;
                    case "touch":
                        Input.touchCount = int.Parse(arg);
                        break;
                    case "tapworld":
                        var point = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        Game.TapWorld(float.Parse(point[0], CultureInfo.InvariantCulture), float.Parse(point[1], CultureInfo.InvariantCulture));
                        break;
                    case "swipe":
                        Game.Swipe(float.Parse(arg, CultureInfo.InvariantCulture));
                        break;
                    case "slide":
                        var slide = arg.Split(' ');
                        // The last word is the value and the words before it form the name. For
                        // example, "slide Music Volume 0.5" gives the name "Music Volume" and the
                        // value 0.5.
                        Report(Game.Slide(string.Join(" ", slide[..^1]), float.Parse(slide[^1], CultureInfo.InvariantCulture)), "no active slider named " + arg);
                        break;
                    case "focus":
                        // Any argument other than "off" gives focus.
                        PlayerLoop.Focus(arg != "off");
                        break;
                    case "link":
                        Branch.OpenLink(arg);
                        break;
                    case "look":
                        Console.WriteLine(Game.Look());
                        break;
                    case "quit":
                        return Game.Settle();
                    default:
                        Console.WriteLine(Help);
                        break;
                }
                // Each handled command is followed by one frame step, and a quit request is
                // checked only after that step.
                Game.Wait(Game.FrameStep);
                if (Application.QuitRequested)
                    return Game.Settle();
            }
            // Reaching the end of input settles the game the same way "quit" does.
            return Game.Settle();
        }

        private static void Report(bool done, string failure)
        {
            if (!done)
                Console.WriteLine(failure);
        }
    }
}
