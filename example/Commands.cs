// The typed commands that stand in for the touch screen and keys: tap, hold, swipe, type, key, wait, show, quit.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    public class Commands
    {
        readonly TextWriter output;
        public Commands(TextWriter output) { this.output = output; }

        /// <summary>Runs one command line; false means quit.</summary>
        public bool Run(string line)
        {
            // Runs of spaces count as one separator, so a blank line does nothing and still
            // returns true.
            var parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return true;
            // Only argument-style errors are caught: a missing argument, a bad number, an unknown
            // key or object, or no board. They are printed and the loop goes on. Any other
            // exception leaves Run.
            try
            {
                switch (parts[0])
                {
                    case "quit": return false;
                    case "wait": Host.Run(Seconds(parts[1])); break;
                    case "show": output.Write(Show()); break;
                    // The two-number form is a board cell given as row and column. It must come
                    // before the plain "tap" case, or that case would take it as a path.
                    case "tap" when parts.Length == 3: TapCell(int.Parse(parts[1]), int.Parse(parts[2])); break;
                    case "tap": Tap(Find(parts[1])); break;
                    case "hold": Hold(Find(parts[1]), Seconds(parts[2])); break;
                    // The remaining words are joined with single spaces, so extra spaces inside
                    // the text are lost.
                    case "type": Type(Find(parts[1]), string.Join(" ", parts.Skip(2))); break;
                    case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), parts[1], true)); Host.Frame(); break;
                    case "swipe": Swipe(int.Parse(parts[1]), int.Parse(parts[2]), parts[3]); break;
                    default: output.WriteLine("unknown command: " + parts[0]); break;
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException || e is InvalidOperationException)
            {
                output.WriteLine(parts[0] + ": " + e.Message);
            }
            return true;
        }

        /// <summary>
        /// Invariant culture, so "0.5" parses the same on every locale.
        /// </summary>
        static float Seconds(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>An object by its path from a scene root ("Canvas/MenuPlay(Clone)/Play"), or by its name alone.</summary>
        public static GameObject Find(string path)
        {
            // A leading "/" makes GameObject.Find match from a scene root only. Otherwise the bare
            // name is tried. Both see only active objects.
            var found = GameObject.Find(path.StartsWith("/") ? path : "/" + path) ?? GameObject.Find(path);
            if (found == null) throw new ArgumentException("no active object " + path);
            return found;
        }

        void Tap(GameObject go)
        {
            // A refused tap is reported, but the frame still runs.
            if (!Pointer.Tap(go)) output.WriteLine("tap: " + go.name + " does not take input now");
            Host.Frame();
        }

        void Hold(GameObject go, float seconds)
        {
            var data = Pointer.Down(go);
            Host.Run(seconds);
            Pointer.Up(data);
            Host.Frame();
        }

        void Type(GameObject go, string text)
        {
            var field = go.GetComponent<InputField>() ?? throw new ArgumentException(go.name + " has no input field");
            // Setting the text does not raise onEndEdit, so it is invoked by hand with the same
            // text.
            field.text = text;
            field.onEndEdit.Invoke(text);
            Host.Frame();
        }

        /// <summary>Taps a board cell (twice in a row is a double tap).</summary>
        void TapCell(int row, int column)
        {
            var grid = UnityEngine.Object.FindObjectOfType<GridState>() ?? throw new InvalidOperationException("no board");
            var cell = grid[row, column] ?? throw new ArgumentException("no cell at " + row + " " + column);
            var events = UnityEngine.Object.FindObjectOfType<GridEvents>();
            // Down and up go to the GridEvents object at the cell's screen point, with no frame
            // between them.
            Pointer.Up(Pointer.Down(events.gameObject, Camera.main.WorldToScreenPoint(cell.transform.position)));
            Host.Frame();
        }

        /// <summary>Drags a board piece from its cell to the neighbouring one (up, down, left or right).</summary>
        void Swipe(int row, int column, string direction)
        {
            var grid = UnityEngine.Object.FindObjectOfType<GridState>() ?? throw new InvalidOperationException("no board");
            int dr = 0, dc = 0;
            switch (direction.ToLowerInvariant())
            {
                case "up": dr = -1; break;
                case "down": dr = 1; break;
                case "left": dc = -1; break;
                case "right": dc = 1; break;
                default: throw new ArgumentException("direction is up, down, left or right");
            }
            var from = grid[row, column] ?? throw new ArgumentException("no cell at " + row + " " + column);
            var events = UnityEngine.Object.FindObjectOfType<GridEvents>();
            var camera = Camera.main;
            var start = camera.WorldToScreenPoint(from.transform.position);
            // Rows grow downward while world y grows upward, so dr is negated. "up" gives dr -1
            // and a world offset of (0, 1, 0). The step is the screen distance of one world unit.
            var step = camera.WorldToScreenPoint(from.transform.position + new Vector3(dc, -dr, 0)) - start;
            var data = Pointer.Down(events.gameObject, start);
            // The drag passes the halfway point, then reaches the neighbour's centre before
            // release.
            Pointer.Move(data, start + step * 0.5f);
            Pointer.Move(data, start + step);
            Pointer.Up(data);
            Host.Frame();
        }

        /// <summary>The loaded scenes, the open windows with their texts and toggles, and the board.</summary>
        public static string Show()
        {
            var sb = new StringBuilder();
            var active = SceneManager.GetActiveScene();
            // Every loaded scene is listed; the active one is marked.
            sb.AppendLine("scenes: " + string.Join(", ", Enumerable.Range(0, SceneManager.sceneCount)
                .Select(i => SceneManager.GetSceneAt(i)).Select(s => s.name + (s == active ? " (active)" : ""))));
            foreach (var top in UnityEngine.Object.FindObjectsOfType<TopPanel>())
                sb.AppendLine("top panel: " + string.Join(", ", top.GetComponentsInChildren<Text>()
                    .Where(t => t.enabled && !string.IsNullOrWhiteSpace(t.text)).Select(t => t.name + " " + t.text)));
            foreach (var badge in UnityEngine.Object.FindObjectsOfType<MessageCount>().Select(c => c.GetComponent<Text>()))
                sb.AppendLine("mailbox badge: " + (badge.enabled ? badge.text : "hidden"));
            foreach (var window in Windows())
            {
                sb.AppendLine("window " + window.name + ":");
                foreach (var t in window.GetComponentsInChildren<Text>().Where(t => t.enabled && !string.IsNullOrWhiteSpace(t.text)))
                    sb.AppendLine("  " + Path(t.transform, window.transform) + ": " + t.text.Replace("\n", " / "));
                foreach (var t in window.GetComponentsInChildren<Toggle>())
                    sb.AppendLine("  [" + (t.isOn ? "x" : " ") + "] " + Path(t.transform, window.transform));
                // Only interactable buttons are listed.
                foreach (var b in window.GetComponentsInChildren<Button>().Where(b => b.interactable))
                    sb.AppendLine("  (" + Path(b.transform, window.transform) + ")");
            }
            Board.Append(sb);
            return sb.ToString();
        }

        /// <summary>Open windows: active objects tagged as windows or carrying a window component.</summary>
        static GameObject[] Windows() =>
            UnityEngine.Object.FindObjectsOfType<GameObject>()
                .Where(g => g.tag.Contains("window") || g.GetComponent<ShadeWindow>() != null)
                .ToArray();

        static string Path(Transform t, Transform root)
        {
            var path = t.name;
            // The path is relative to the window, without the window's own name. If root is not an
            // ancestor, it runs up to the scene root.
            for (var p = t.parent; p != null && p != root; p = p.parent) path = p.name + "/" + path;
            return path;
        }
    }
}
