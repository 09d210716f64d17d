// The start of Switchcraft outside Unity: this program plays Unity's part and no more. It fills the scene table
// (SceneTable.cs), loads the launcher scene (or the scene given with --scene), runs the player loop, and is the
// touchscreen: it reads typed commands from standard input, turns them into the input the game reads, and
// prints what a screen would show. The game's log goes to standard error.
using System;
using System.IO;
using System.Linq;
using System.Text;
using alsanor.spiritbubbles;
using PuzzleCore;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Switchcraft.Host
{
    public static class Program
    {
        const float FrameLength = 1f / 30f;
        const float SettleSeconds = 0.5f;
        const int DragFrames = 40;

        const string Help = @"commands:
  click <object name>      tap a button (or anything that takes a tap) by its object's name; name#N takes the
                           N-th of that name in the order show lists them (name#2 the second)
  drag <object> <x> <y> <x> <y>...  press a finger on the named object, draw it through the points (fractions of
                           the object's rectangle: 0 0 its bottom left, 1 1 its top right) and lift it
  swap <x1> <y1> <x2> <y2> drag a gem from one board cell to its neighbour (x from the left, y from the bottom)
  type <text>              type into the focused text field;  submit  presses enter
  back                     press the device's back button
  key <KeyCode>            press and release a key of the keyboard (Z, Alpha3, shift+Z...)
  wait <seconds>           let the game run
  pause / resume           the app goes to the background and comes back
  show                     what the screen shows, and the clipboard when it holds text
  quit";

        /// <summary>The environment the game runs in, applied at each start: the testers' build (configuration CI) runs
        /// in CI; --environment sets another; else the bundled Config/SbsEnvironmentId (production) holds.</summary>
#if CI
        public static SbsEnvironment.Environment? environment = SbsEnvironment.Environment.CI;
#else
        public static SbsEnvironment.Environment? environment;
#endif

        public static int Main(string[] args)
        {
            Application.persistentDataPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Switchcraft");
            Start(Options(args));
            Console.WriteLine(Show());

            string line;
            while ((line = Console.ReadLine()) != null && !Application.quitRequested)
            {
                var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                var rest = line.Trim().Substring(words[0].Length).Trim();
                switch (words[0])
                {
                    case "click": Console.WriteLine(Click(rest)); Run(SettleSeconds); break;
                    case "drag" when words.Length >= 6: Console.WriteLine(Drag(words[1], words.Skip(2).Select(w => float.Parse(w, System.Globalization.CultureInfo.InvariantCulture)).ToArray())); Run(SettleSeconds); break;
                    case "swap" when words.Length == 5: Console.WriteLine(Swap(words.Skip(1).Select(int.Parse).ToArray())); Run(SettleSeconds); break;
                    case "type": TextEntry.Type(rest); Run(SettleSeconds); break;
                    case "submit": TextEntry.Submit(); Run(SettleSeconds); break;
                    case "key": Console.WriteLine(Key(rest)); Run(SettleSeconds); break;
                    case "back": Inputs.PressKey(KeyCode.Escape); Run(FrameLength); Inputs.ReleaseKey(KeyCode.Escape); Run(SettleSeconds); break;
                    case "wait": Run(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)); break;
                    case "pause": PlayerLoop.Pause(true); break;
                    case "resume": PlayerLoop.Pause(false); Run(SettleSeconds); break;
                    case "show": Console.WriteLine(Show()); break;
                    case "quit": PlayerPrefs.Save(); return 0;
                    default: Console.WriteLine(Help); break;
                }
            }
            PlayerPrefs.Save();
            return 0;
        }

        /// <summary>The command line's options: --environment CI|STAGING|PRODUCTION, --playback <file> (the engine plays
        /// that event stream back in the next round, saved in the player's prefs), --scene <name>. Returns the scene to start.</summary>
        public static string Options(params string[] args)
        {
            string scene = SceneTable.Launcher;
            for (int i = 0; i < args.Length - 1; i++)
                if (args[i] == "--scene") scene = args[i + 1];
                else if (args[i] == "--environment") environment = Enum.Parse<SbsEnvironment.Environment>(args[i + 1], true);
                else if (args[i] == "--playback") EnginePrefs.SwitchToPlayback(System.IO.Path.GetFullPath(args[i + 1]));
            return scene;
        }

        /// <summary>The player starts: an Android device in the chosen environment, the scene table filled, the given
        /// scene loaded and a few seconds run so that the start settles.</summary>
        public static void Start(string scene)
        {
            Application.platform = RuntimePlatform.Android;
            if (environment != null) SbsEnvironment.CurrentEnvironment = environment.Value;
            PlayerLoop.Reset();
            SceneTable.Fill();
            SceneManager.LoadScene(scene);
            Run(5f);
        }

        public static void Run(float seconds) => PlayerLoop.Run(seconds, FrameLength);

        /// <summary>A tap on the named object: pointer enter, down, up, click and exit, sent as Unity's touch input
        /// sends them to the object under the finger. Nothing reaches the game while it blocks input.</summary>
        public static string Click(string name)
        {
            var answer = Find<IPointerClickHandler>(name, out var target);
            if (answer != "") return answer;
            var pointer = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
            ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerEnterHandler);
            ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerClickHandler);
            ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerExitHandler);
            return "";
        }

        /// <summary>A finger pressed on the named object, drawn through the given points (x, y as fractions of the
        /// object's rectangle) and lifted.</summary>
        public static string Drag(string name, params float[] points)
        {
            var answer = Find<IDragHandler>(name, out var target);
            if (answer != "") return answer;
            var corners = new Vector3[4];
            ((RectTransform)target.transform).GetWorldCorners(corners);
            var camera = target.GetComponentInParent<Canvas>()?.worldCamera;
            return Drag(name, Enumerable.Range(0, points.Length / 2).Select(i => RectTransformUtility.WorldToScreenPoint(camera,
                corners[0] + Vector3.Scale(corners[2] - corners[0], new Vector3(points[2 * i], points[2 * i + 1])))).ToArray());
        }

        /// <summary>A finger pressed on the named object at the first screen point, drawn through the others (each
        /// stretch in DragFrames frames) and lifted: pointer down, begin drag, drags, end drag and up, as Unity's
        /// event system sends them.</summary>
        public static string Drag(string name, params Vector2[] points)
        {
            var answer = Find<IDragHandler>(name, out var target);
            if (answer != "") return answer;
            var pointer = new PointerEventData(EventSystem.current) { position = points[0] };
            var dragged = ExecuteEvents.GetEventHandler<IDragHandler>(target);
            ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(dragged, pointer, ExecuteEvents.beginDragHandler);
            for (int i = 1; i < points.Length; i++)
            {
                for (int s = 1; s <= DragFrames; s++)
                {
                    pointer.position = Vector2.Lerp(points[i - 1], points[i], (float)s / DragFrames);
                    ExecuteEvents.Execute(dragged, pointer, ExecuteEvents.dragHandler);
                    Run(FrameLength);
                }
            }
            ExecuteEvents.Execute(dragged, pointer, ExecuteEvents.endDragHandler);
            ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerUpHandler);
            return "";
        }

        /// <summary>The object by name (or parent/name), names compared without trailing spaces: for a name ending in
        /// #N the N-th of them that Show lists, else one that a tap reaches first, one that takes the event next, an
        /// enabled control next. While a modal dialog is open a touch reaches only the topmost one (the last opened)
        /// and what lies above it. Answers "" if the event can reach the object, else why not, as the game would.</summary>
        static string Find<THandler>(string name, out GameObject target) where THandler : IEventSystemHandler
        {
            var nth = System.Text.RegularExpressions.Regex.Match(name, @"^(.*)#(\d+)$");
            var key = (nth.Success ? nth.Groups[1].Value : name).TrimEnd();
            var screen = ActiveObjects().ToList();
            var dialog = screen.FindLastIndex(g => g.GetComponent<alsanor.spiritbubbles.foundation.IModalSceneRoot>() != null);
            var named = screen.Where(g => Path(g).TrimEnd() == key || Path(g).TrimEnd().EndsWith("/" + key) || g.name.TrimEnd() == key);
            target = nth.Success ? named.Where(Listed).ElementAtOrDefault(int.Parse(nth.Groups[2].Value) - 1)
                : named.OrderByDescending(g => screen.IndexOf(g) >= dialog).ThenByDescending(g => ExecuteEvents.GetEventHandler<THandler>(g) != null)
                    .ThenByDescending(g => g.GetComponent<Selectable>()?.IsInteractable() ?? false).FirstOrDefault();
            if (target == null) return "nothing named '" + name + "' is on the screen";
            if (EventSystem.current == null) return "no event system";
            if (BlockInputEngine.IsAnyBlockInputEngineLocked()) return "input is blocked";
            return screen.IndexOf(target) < dialog ? "'" + name + "' is behind an open dialog" : "";
        }

        /// <summary>A key pressed and released over a frame, as back presses Escape; shift+ holds the left shift key
        /// down with it and lifts it a frame later.</summary>
        public static string Key(string name)
        {
            bool shift = name.StartsWith("shift+");
            if (!Enum.TryParse(shift ? name.Substring(6) : name, out KeyCode key)) return "no key named '" + name + "'";
            if (shift) Inputs.PressKey(KeyCode.LeftShift);
            Inputs.PressKey(key);
            Run(FrameLength);
            Inputs.ReleaseKey(key);
            Run(FrameLength);
            Inputs.ReleaseKey(KeyCode.LeftShift);
            return "";
        }

        /// <summary>A finger drags from one board cell to another, as the board's camera sees them.</summary>
        public static string Swap(params int[] cells)
        {
            var board = UnityEngine.Object.FindObjectOfType<BoardView>();
            if (board == null) return "no board on the screen";
            Vector2 Screen(int x, int y) => board.boardCamera.WorldToScreenPoint(board.transform.TransformPoint(new Vector3(x, y)));
            Inputs.MoveMouse(Screen(cells[0], cells[1]));
            Inputs.PressMouse();
            Run(FrameLength);
            Inputs.MoveMouse(Screen(cells[2], cells[3]));
            Run(FrameLength);
            Inputs.ReleaseMouse();
            return "";
        }

        static System.Collections.Generic.IEnumerable<GameObject> ActiveObjects() =>
            UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject);

        /// <summary>An object's name with its parent's, which tells apart the many objects named "button".</summary>
        static string Path(GameObject go) => go.transform.parent == null ? go.name : go.transform.parent.name + "/" + go.name;

        static string TextOf(GameObject go) => go.GetComponent<TMP_Text>()?.text ?? go.GetComponent<Text>()?.text ?? go.GetComponent<TMP_InputField>()?.text;

        /// <summary>Whether Show lists the object: it shows a text or is a control that can be tapped.</summary>
        static bool Listed(GameObject go) => !string.IsNullOrWhiteSpace(TextOf(go)) || (go.GetComponent<Selectable>()?.IsInteractable() ?? false);

        /// <summary>The screen as text: the buttons that can be tapped and the texts shown, scene by scene, then the
        /// board as rows of cell codes (a cover before the item it covers, as i:o1) with the moves left and the
        /// objectives, and last the clipboard when it holds text.</summary>
        public static string Show()
        {
            var screen = new StringBuilder();
            foreach (var go in ActiveObjects())
            {
                var text = TextOf(go);
                if (!string.IsNullOrWhiteSpace(text)) screen.AppendLine("  " + Path(go) + ": " + text.Replace("\n", " / "));
                var control = go.GetComponent<Selectable>();
                if (control != null && control.IsInteractable()) screen.AppendLine("  [" + Path(go) + "]");
            }
            var onScreen = UnityEngine.Object.FindObjectOfType<BoardView>() != null && PuzzleCore.Injector.Has<Round>() && PuzzleCore.Injector.Has<PuzzleCore.Grid>();
            var grid = onScreen ? PuzzleCore.Injector.Get<PuzzleCore.Grid>() : null;
            var items = grid?.items;
            if (items != null)
            {
                var round = PuzzleCore.Injector.Get<Round>();
                screen.AppendLine("  board, moves left " + round.movesLeft + ":");
                for (int y = items.GetLength(1) - 1; y >= 0; y--)
                {
                    screen.Append("  " + y.ToString().PadLeft(2) + " |");
                    for (int x = 0; x < items.GetLength(0); x++)
                    {
                        var e = items[x, y];
                        var cover = grid.covers[x, y];
                        screen.Append(((cover == null ? "" : cover.definition + ":") + (e == null ? "." : e.definition + ((int)e.color > 0 ? ((int)e.color).ToString() : ""))).PadLeft(5));
                    }
                    screen.AppendLine();
                }
                foreach (var o in round.objectiveProgress) screen.AppendLine("  objective " + o.type + " " + o.color + ": " + o.currentAmount + "/" + o.targetAmount);
            }
            if (!string.IsNullOrEmpty(GUIUtility.systemCopyBuffer)) screen.AppendLine("  clipboard: " + GUIUtility.systemCopyBuffer);
            return screen.ToString();
        }
    }
}
