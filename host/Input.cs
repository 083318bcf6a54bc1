// The player's input, read from a file before the loop and applied between frames through the input devices and the
// event system, as the engine applies queued device events at the start of a frame.
// A line: "<frame> <verb> args" (frame absolute from the start, or "+N" after the previous line fired), or
// "wait <Scene>" (the following lines wait until that scene has loaded and the loading screen is done). "#" starts a
// comment. Verbs: key <Key>, hold <Key> <frames>, pointer <x> <y>, tile <x> <z>, click [left|right] [frames] (the
// button held that many frames, 1 by default; with the pointer off the screen, e.g. over a tile beyond its edge, the click
// reaches nothing and the host says so), scroll <delta>,
// button <path> and toggle <path> (the pointer moves to the object's place and clicks there: the event system's hit test
// decides what the click reaches; an object hidden, off the screen or covered is not reached, and the host says so),
// choose <path> <N> (the dropdown clicked open, then its Nth option from 0 clicked in the list), type <path> <text> (into
// an input field), slide <path> <value> (the slider's handle pressed at its place, through the hit test as a button, and
// dragged to the value; a slider not reached, or one the drag leaves off the value, e.g. not interactable, the host names).
// A name in a path may end in [N]: the Nth (from 0) active child of that name, e.g. a list entry.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Global;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.SceneManagement;

namespace Host
{
    public sealed class InputScript
    {
        /// <summary>What --new-game stands for: the first profile slot twice (a new slot creates the profile, the filled
        /// slot chooses it and closes the panel), then New Game.</summary>
        public const string NewGame = "wait MainMenu\n+1 button ProfileSelect/Slots/0\n+1 button ProfileSelect/Slots/0\n+1 button MainMenu/newGameButton\n";

        sealed class Line
        {
            public int Number, Frame;
            public bool Relative;
            public string[] Words;
        }

        readonly List<Line> _lines = new List<Line>();
        readonly List<KeyValuePair<int, Action>> _later = new List<KeyValuePair<int, Action>>();
        int _next, _anchor;

        public static InputScript FromFile(string path) => Parse(File.ReadAllText(path));

        public static InputScript Parse(string text)
        {
            var script = new InputScript();
            var lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                var content = lines[i];
                int hash = content.IndexOf('#');
                if (hash >= 0) content = content.Substring(0, hash);
                var words = content.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                var line = new Line { Number = i + 1, Words = words };
                if (words[0] == "wait" && words.Length != 2) throw new FormatException($"input line {line.Number}: expected 'wait <Scene>'");
                if (words[0] != "wait")
                {
                    line.Relative = words[0].StartsWith("+");
                    if (words.Length < 2 || !int.TryParse(words[0].TrimStart('+'), NumberStyles.None, CultureInfo.InvariantCulture, out line.Frame))
                        throw new FormatException($"input line {line.Number}: expected '<frame> <verb> args' or 'wait <Scene>'");
                    line.Words = words[1..];
                }
                script._lines.Add(line);
            }
            return script;
        }

        /// <summary>Applies what is due after <paramref name="frame"/> frames have run; it counts in the next frame.</summary>
        public void Apply(int frame)
        {
            for (int i = 0; i < _later.Count; i++)
                if (_later[i].Key <= frame) { Do(_later[i].Value); _later.RemoveAt(i--); }
            while (_next < _lines.Count)
            {
                var line = _lines[_next];
                if (line.Words[0] == "wait")
                {
                    if (SceneManager.GetActiveScene().name != line.Words[1] || LoadingScreenManager.IsLoading) return;
                }
                else if (frame < (line.Relative ? _anchor + line.Frame : line.Frame)) return;
                else
                {
                    Console.WriteLine($"[host] frame {frame}: {string.Join(" ", line.Words)}");
                    var l = line;
                    Do(() => Fire(l, frame));
                }
                _anchor = frame;
                _next++;
            }
        }

        // An exception in the game's handlers is logged, as the engine logs it, and the run goes on.
        static void Do(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        void Fire(Line line, int frame)
        {
            var w = line.Words;
            var mouse = Mouse.current;
            switch (w[0])
            {
                case "key":
                case "hold":
                    var key = (Key)Enum.Parse(typeof(Key), w[1], true);
                    Keyboard.current.SetKey(key, true);
                    Later(frame + (w[0] == "hold" ? int.Parse(w[2], CultureInfo.InvariantCulture) : 1), () => Keyboard.current.SetKey(key, false));
                    break;
                case "pointer":
                    mouse.SetPosition(new Vector2(Number(w[1]), Number(w[2])));
                    break;
                case "tile":
                    mouse.SetPosition(TileOnScreen(int.Parse(w[1], CultureInfo.InvariantCulture), int.Parse(w[2], CultureInfo.InvariantCulture)));
                    var point = mouse.position.ReadValue();
                    if (!OnScreen(point))
                        Console.WriteLine($"[host] input line {line.Number}: tile {w[1]} {w[2]} is off the screen, at {point}: no click reaches it");
                    break;
                case "click":
                    var at = mouse.position.ReadValue();
                    if (!OnScreen(at))
                    {
                        Console.WriteLine($"[host] input line {line.Number}: the click at {at} is off the screen: it reaches nothing");
                        break;
                    }
                    var button = w.Length > 1 && w[1] == "right" ? MouseButton.Right : MouseButton.Left;
                    mouse.SetButton(button, true);
                    Later(frame + (w.Length > 2 ? int.Parse(w[2], CultureInfo.InvariantCulture) : 1), () =>
                    {
                        mouse.SetButton(button, false);
                        // The event system clicks the UI under the pointer when the button comes up.
                        if (button == MouseButton.Left) Click(UiUnderPointer(mouse.position.ReadValue()));
                    });
                    break;
                case "scroll":
                    mouse.SetScroll(new Vector2(0f, Number(w[1])));
                    break;
                case "button":
                case "toggle":
                    Press(line, w[1]);
                    break;
                case "choose":
                    var list = Press(line, w[1]) ? Lookup(w[1]).transform.Find("Dropdown List") : null;
                    int option = int.Parse(w[2], CultureInfo.InvariantCulture);
                    if (list && option < list.childCount) Press(line, list.GetChild(option).gameObject);
                    else if (list) Console.WriteLine($"[host] input line {line.Number}: {w[1]} has no option {option}");
                    break;
                case "type":
                    Find(line, w[1]).GetComponent<TMPro.TMP_InputField>().text = string.Join(" ", w[2..]);
                    break;
                case "slide":
                    Slide(line, w[1], Number(w[2]));
                    break;
                default:
                    throw new FormatException($"input line {line.Number}: unknown verb {w[0]}");
            }
        }

        /// <summary>A player's click at the object's place: the pointer moves to the centre of its rect on the screen, and the
        /// event system's hit test there finds the frontmost UI; the click reaches the object only if that is the object or a
        /// part of it (the same pointer handler takes it). Otherwise the host says what was there, and nothing is pressed.</summary>
        static bool Press(Line line, string path)
        {
            var target = Lookup(path);
            if (target) return Press(line, target);
            Console.WriteLine($"[host] input line {line.Number}: no shown {path} to press");
            return false;
        }

        static bool Press(Line line, GameObject target)
        {
            var hit = Reach(line, target, 0.5f, "click");
            if (hit) Click(hit);
            return hit;
        }

        /// <summary>A player's drag of a slider's handle: the pointer goes to the handle's place (the slider's value along its
        /// rect, from left to right), and where the hit test there reaches the slider, presses it, drags to the value's place
        /// and lets go. A slider not reached, or one the drag leaves off the value (not interactable, or the value beyond its
        /// range), is refused: the host says so.</summary>
        static void Slide(Line line, string path, float value)
        {
            var slider = Lookup(path) is { } found && found ? found.GetComponent<UnityEngine.UI.Slider>() : null;
            if (!slider) { Console.WriteLine($"[host] input line {line.Number}: no shown slider {path} to drag"); return; }
            var hit = Reach(line, slider.gameObject, Mathf.InverseLerp(slider.minValue, slider.maxValue, slider.value), "drag");
            if (!hit) return;
            Send<IPointerDownHandler>(hit, (h, e) => h.OnPointerDown(e));
            var from = Mouse.current.position.ReadValue();
            var to = PlaceOf(line, slider.gameObject, Mathf.InverseLerp(slider.minValue, slider.maxValue, value));
            Mouse.current.SetPosition(to);
            Send<IDragHandler>(hit, (h, e) => h.OnDrag(e));
            Send<IPointerUpHandler>(hit, (h, e) => h.OnPointerUp(e));
            float pixel = (slider.maxValue - slider.minValue) / Mathf.Max(1f, (PlaceOf(line, slider.gameObject, 1f) - PlaceOf(line, slider.gameObject, 0f)).magnitude);
            if (Mathf.Abs(slider.value - value) > Mathf.Abs(pixel) + (slider.wholeNumbers ? 0.5f : 0f))
                Console.WriteLine($"[host] input line {line.Number}: the drag from {from} to {to} leaves {slider.name} at {slider.value}" + (slider.interactable ? "" : ": it is not interactable"));
        }

        /// <summary>The pointer moved to a point of the object's rect on the screen (<paramref name="along"/> its width from the
        /// left, mid-height): the frontmost UI there, if it is the object or a part of it (the same pointer handler takes it).
        /// Otherwise the host says what was there, and gives nothing.</summary>
        static GameObject Reach(Line line, GameObject target, float along, string act)
        {
            var point = PlaceOf(line, target, along);
            Mouse.current.SetPosition(point);
            var hit = OnScreen(point) ? UiUnderPointer(point) : null;
            if (hit && PointerHandler(hit) == PointerHandler(target)) return hit;
            Console.WriteLine($"[host] input line {line.Number}: the {act} at {target.name}'s place {point} reaches " + (hit ? PathOf(hit.transform) : "nothing"));
            return null;
        }

        static bool OnScreen(Vector2 point) => point.x >= 0f && point.y >= 0f && point.x < Screen.width && point.y < Screen.height;

        static Vector2 PlaceOf(Line line, GameObject target, float along)
        {
            var rect = target.transform as RectTransform;
            var canvas = target.GetComponentInParent<Canvas>();
            if (!rect || !canvas) throw new ArgumentException($"input line {line.Number}: {target.name} is no UI object");
            for (var t = canvas.transform.parent; t; t = t.parent) if (t.GetComponent<Canvas>() is { } outer) canvas = outer;
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            var camera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            return RectTransformUtility.WorldToScreenPoint(camera, Vector3.Lerp(corners[0] + corners[1], corners[3] + corners[2], along) / 2f);
        }

        static string PathOf(Transform t) => t.parent ? PathOf(t.parent) + "/" + t.name : t.name;

        /// <summary>The object that takes a press there: the nearest from the object up with a pointer handler.</summary>
        static GameObject PointerHandler(GameObject go)
        {
            for (var t = go.transform; t; t = t.parent)
                if (t.GetComponent<IPointerClickHandler>() != null || t.GetComponent<IPointerDownHandler>() != null) return t.gameObject;
            return null;
        }

        static GameObject Find(Line line, string path) =>
            Lookup(path) is { } target && target ? target : throw new ArgumentException($"input line {line.Number}: no active object {path}");

        static GameObject Lookup(string path)
        {
            var target = GameObject.Find(path);
            if (!target && path.Contains('['))
            {
                var names = path.Split('/');
                var t = GameObject.Find(names[0]) is { } root ? root.transform : null;
                for (int i = 1; t && i < names.Length; i++) t = Child(t, names[i]);
                target = t ? t.gameObject : null;
            }
            return target;
        }

        /// <summary>The active child of that name; "name[N]" the Nth (from 0) of them.</summary>
        static Transform Child(Transform parent, string name)
        {
            int open = name.IndexOf('['), n = open > 0 ? int.Parse(name[(open + 1)..^1], CultureInfo.InvariantCulture) : 0;
            if (open > 0) name = name[..open];
            foreach (Transform child in parent)
                if (child.name == name && child.gameObject.activeInHierarchy && n-- == 0) return child;
            return null;
        }

        /// <summary>The player's hands at the start: no key or button held, the pointer mid-screen (at a screen edge the
        /// camera would pan).</summary>
        public static void Rest()
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
                if (key != Key.None) Keyboard.current.SetKey(key, false);
            foreach (MouseButton button in Enum.GetValues(typeof(MouseButton))) Mouse.current.SetButton(button, false);
            Mouse.current.SetPosition(new Vector2(Screen.width / 2f, Screen.height / 2f));
        }

        void Later(int frame, Action action) => _later.Add(new KeyValuePair<int, Action>(frame, action));

        static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>The screen point of a map tile's surface through the game camera's projection.</summary>
        public static Vector2 TileOnScreen(int x, int z)
        {
            var tile = Controller.Map.MapController.Instance ? Controller.Map.MapController.Instance.GetGameplayTile(x, z) : null;
            if (!tile) throw new ArgumentException($"no map tile ({x}, {z})");
            var camera = Camera.main;
            if (!camera) throw new ArgumentException("no game camera (the intro film hides it)");
            var p = camera.WorldToScreenPoint(tile.GetSurfacePosition());
            return new Vector2(p.x, p.y);
        }

        static GameObject UiUnderPointer(Vector2 position)
        {
            var system = EventSystem.current;
            if (!system) return null;
            var hits = new List<RaycastResult>();
            system.RaycastAll(new PointerEventData(system) { position = position }, hits);
            return hits.Count > 0 ? hits[0].gameObject : null;
        }

        /// <summary>A pointer press as the event system sends it: down, up, then click, each to every handler of the nearest
        /// object from the target up that has one.</summary>
        static void Click(GameObject target)
        {
            Send<IPointerDownHandler>(target, (h, e) => h.OnPointerDown(e));
            Send<IPointerUpHandler>(target, (h, e) => h.OnPointerUp(e));
            Send<IPointerClickHandler>(target, (h, e) => h.OnPointerClick(e));
        }

        static void Send<T>(GameObject target, Action<T, PointerEventData> send)
        {
            for (var t = target ? target.transform : null; t; t = t.parent)
            {
                var handlers = t.GetComponents<T>();
                foreach (var handler in handlers)
                    send(handler, new PointerEventData(EventSystem.current) { position = Mouse.current.position.ReadValue() });
                if (handlers.Length > 0) return;
            }
        }
    }
}
